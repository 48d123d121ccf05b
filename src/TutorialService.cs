using System.Collections.Generic;
using System.Linq;
using EvbeDor;
using UnityEngine;
using UnityExtensions;

/// <summary>
/// Drives the tutorial: an FSM of every checkpoint, started at the player's saved checkpoint. Checkpoints move it on
/// themselves; the service fires their trigger events (a battle's result, a feature that opens, the debug console),
/// keeps the trigger points done in the player, and offers the checkpoints what they share.
/// </summary>
public class TutorialService : Service
{
    /// <summary>Raised with { trigger type, checkpoint id } to move a checkpoint on.</summary>
    public static GalnovoAction OnTriggerNextSequenceEvent;

    public static uint KNIGHT_1 = GameConstant.INIT_CHARACTER_UNIT_ID_LIST[0];

    /// <summary>The checkpoint that a quest's battle result moves on.</summary>
    private static readonly Dictionary<uint, TutorialCPStateID> s_questCheckpoints = new Dictionary<uint, TutorialCPStateID>
    {
        { 101, TutorialCPStateID.Incarnam1Checkpoint },
        { 102, TutorialCPStateID.Incarnam2Checkpoint },
        { 103, TutorialCPStateID.Incarnam13Checkpoint },
        { 104, TutorialCPStateID.Incarnam4Checkpoint },
        { 105, TutorialCPStateID.Incarnam5Checkpoint },
    };

    private readonly InstFSMManager m_fsm = new InstFSMManager();
    private bool m_arrowInMainScreenHidden;

    public bool Incarnam2BossWave { get; set; }

    /// <summary>The unit of the evolution lesson: the first that can evolve, with its materials, so that a lesson resumed after a restart finds it.</summary>
    public uint GetEvolutionTriggerUnitID
    {
        get { return GameUtility.GetGamePlayer().GetAllUnits().Values.Where(u => u.isCanEvolve && GameUtility.GetGamePlayer().HasEvolutionMaterials(u)).Select(u => u.unit_id).FirstOrDefault(); }
    }

    /// <summary>The unit of the summon lesson: the first that can be summoned.</summary>
    public uint GetSummonTriggerUnitID
    {
        get { return GameUtility.GetGamePlayer().GetAllUnits().Values.Where(u => u.isCanSummon).Select(u => u.unit_id).FirstOrDefault(); }
    }

    void Awake()
    {
        m_fsm.AddState(new SettingUpCPState((int)TutorialCPStateID.SettingUp, m_fsm));
        m_fsm.AddState(new HardTutorialCPState((int)TutorialCPStateID.HardTutorialCheckpoint, m_fsm));
        m_fsm.AddState(new Incarnam1BattleCPState((int)TutorialCPStateID.Incarnam1BattleCheckpoint, m_fsm));
        m_fsm.AddState(new Incarnam3CPState((int)TutorialCPStateID.Incarnam3Checkpoint, m_fsm));
        m_fsm.AddState(new Incarnam5CPState((int)TutorialCPStateID.Incarnam5Checkpoint, m_fsm));
        m_fsm.AddState(new Incarnam1CPState((int)TutorialCPStateID.Incarnam1Checkpoint, m_fsm));
        m_fsm.AddState(new Incarnam2CPState((int)TutorialCPStateID.Incarnam2Checkpoint, m_fsm));
        m_fsm.AddState(new Incarnam4CPState((int)TutorialCPStateID.Incarnam4Checkpoint, m_fsm));
        m_fsm.AddState(new RegGachaCPState((int)TutorialCPStateID.RegGachaCheckpoint, m_fsm));
        m_fsm.AddState(new Incarnam13CPState((int)TutorialCPStateID.Incarnam13Checkpoint, m_fsm));
        m_fsm.AddState(new IdleCPState((int)TutorialCPStateID.IdleCheckpoint, m_fsm));
        m_fsm.AddState(new BossBattleCPState((int)TutorialCPStateID.GobultGame, m_fsm));
        m_fsm.AddState(new GachaCPState((int)TutorialCPStateID.Gacha, m_fsm));
        m_fsm.AddState(new EndTutorialCPState((int)TutorialCPStateID.EndTutorial, m_fsm));
        m_fsm.AddState(new ClassSelectCPState((int)TutorialCPStateID.ClassSelect, m_fsm));
        m_fsm.AddState(new CompleteTutorialCPState((int)TutorialCPStateID.CompleteTutorial, m_fsm));
        m_fsm.AddState(new InGGameCPState((int)TutorialCPStateID.InGGame, m_fsm));
        m_fsm.AddState(new TriggerSummonCPState((int)TutorialCPStateID.TriggerSummon, m_fsm));
        m_fsm.AddState(new TriggerEvolveCPState((int)TutorialCPStateID.TriggerEvolve, m_fsm));
        m_fsm.AddState(new ArenaTriggerCPState((int)TutorialCPStateID.ArenaTrigger, m_fsm));
        m_fsm.AddState(new VortexTriggerCPState((int)TutorialCPStateID.VortexTrigger, m_fsm));
        m_fsm.AddState(new HeroicDungeonTriggerCPState((int)TutorialCPStateID.HeroicDungeonTrigger, m_fsm));
        m_fsm.AddState(new GemConverterTriggerCPState((int)TutorialCPStateID.GemConverterTrigger, m_fsm));
        m_fsm.AddState(new SkillUpgradeTriggerCPState((int)TutorialCPStateID.SkillUpgradeTrigger, m_fsm));
        m_fsm.AddState(new VillageCPState((int)TutorialCPStateID.Village, m_fsm));
        m_fsm.AddState(new PreventExitCPState((int)TutorialCPStateID.PreventExit, m_fsm));
    }

    public TutorialCPstate getCurrTutoCP
    {
        get { return (TutorialCPstate)m_fsm.GetCurrentState(); }
    }

    /// <summary>
    /// The checkpoint that the player's save holds: read as a checkpoint enters, before it records its own, the one
    /// before it; after a restart, the one the player had reached, so that a checkpoint entered at boot goes on.
    /// </summary>
    public int getPrevTutoCPID
    {
        get { return GameUtility.GetGamePlayer().GetLastCompletedTutorialStep(); }
    }

    public bool isTutorialCompleted
    {
        get { return IsTriggerPointCompleted((int)TutorialPoint.TUTO_COMPLETED); }
    }

    /// <summary>Enters the player's saved checkpoint, or the first one for a new player.</summary>
    public void StartTutorial()
    {
        int step = GameUtility.GetGamePlayer().GetLastCompletedTutorialStep();
        changeCPState(step < 0 ? (int)TutorialCPStateID.SettingUp : step);
    }

    public void changeCPState(int cpStateId)
    {
        m_fsm.ChangeState(cpStateId);
    }

    public void SaveTriggerPointState(int triggerPoint)
    {
        GameUtility.GetGamePlayer().SaveTriggerPoint(triggerPoint);
        // A checkpoint done is progress that stays, also when a sequence turned saving off.
        GameUtility.GetGameStateManager().SavingEnabled = true;
    }

    public bool IsTriggerPointCompleted(int triggerPoint)
    {
        return GameUtility.GetGamePlayer().IsTriggerPointSaved(triggerPoint);
    }

    /// <summary>Raises a checkpoint's trigger event, entering the checkpoint first; a checkpoint done takes none.</summary>
    public void FireTrigger(TriggerPointType type, int cpStateId)
    {
        if (IsTriggerPointCompleted(cpStateId))
        {
            return;
        }
        if (getCurrTutoCP == null || getCurrTutoCP.GetId() != cpStateId)
        {
            changeCPState(cpStateId);
        }
        D.Log("[TutorialService] trigger " + type + " for checkpoint " + (TutorialCPStateID)cpStateId);
        OnTriggerNextSequenceEvent.InvokeEvent((int)type, cpStateId);
    }

    /// <summary>
    /// A battle's result: the boss fights move their own checkpoint on, the Incarnam quests theirs; once the first
    /// chapter is cleared, the next result between checkpoints opens the heroic dungeon.
    /// </summary>
    public void OnBattleResult(uint questId)
    {
        int current = getCurrTutoCP != null ? getCurrTutoCP.GetId() : -1;
        TutorialCPStateID checkpoint;
        if (current == (int)TutorialCPStateID.HardTutorialCheckpoint || current == (int)TutorialCPStateID.GobultGame)
        {
            FireTrigger(TriggerPointType.BATTLE_RESULT, current);
        }
        else if (s_questCheckpoints.TryGetValue(questId, out checkpoint) && !IsTriggerPointCompleted((int)checkpoint))
        {
            FireTrigger(TriggerPointType.BATTLE_RESULT, (int)checkpoint);
        }
        else if (IsIdle && GameUtility.IsChapterComplete(1))
        {
            FireTrigger(TriggerPointType.BATTLE_RESULT, (int)TutorialCPStateID.HeroicDungeonTrigger);
        }
    }

    /// <summary>True where the tutorial waits between checkpoints, and the features' checkpoints may start.</summary>
    public bool IsIdle
    {
        get
        {
            int id = getCurrTutoCP != null ? getCurrTutoCP.GetId() : -1;
            return id == (int)TutorialCPStateID.PreventExit || id == (int)TutorialCPStateID.IdleCheckpoint || id == (int)TutorialCPStateID.InGGame;
        }
    }

    /// <summary>Fires the trigger of the first feature that has opened to the player and whose checkpoint is not done.</summary>
    public void CheckFeatureTriggers()
    {
        if (!IsIdle)
        {
            return;
        }
        GamePlayer player = GameUtility.GetGamePlayer();
        int level = player.GetCurrentLevel();
        var features = new List<KeyValuePair<TutorialCPStateID, bool>>
        {
            new KeyValuePair<TutorialCPStateID, bool>(TutorialCPStateID.SkillUpgradeTrigger, level >= GameUtility.GetUnlockSkillLevel()),
            new KeyValuePair<TutorialCPStateID, bool>(TutorialCPStateID.GemConverterTrigger, level >= GameUtility.GetUnlockGoldConverterLevel()),
            new KeyValuePair<TutorialCPStateID, bool>(TutorialCPStateID.ArenaTrigger, level >= GameUtility.GetUnlockArenaLevel()),
            new KeyValuePair<TutorialCPStateID, bool>(TutorialCPStateID.VortexTrigger, level >= GameUtility.GetUnlockVortexExpLevel(VortexType.Exp)),
            new KeyValuePair<TutorialCPStateID, bool>(TutorialCPStateID.TriggerSummon, GetSummonTriggerUnitID != 0),
            new KeyValuePair<TutorialCPStateID, bool>(TutorialCPStateID.TriggerEvolve, GetEvolutionTriggerUnitID != 0),
        };
        KeyValuePair<TutorialCPStateID, bool> open = features.FirstOrDefault(f => f.Value && !IsTriggerPointCompleted((int)f.Key));
        if (open.Value)
        {
            FireTrigger(TriggerPointType.TRIGGER, (int)open.Key);
        }
    }

    public bool IsIncarnam_BattleRewardTutorialStage()
    {
        int id = getCurrTutoCP != null ? getCurrTutoCP.GetId() : -1;
        return id == (int)TutorialCPStateID.Incarnam1Checkpoint || id == (int)TutorialCPStateID.Incarnam2Checkpoint || id == (int)TutorialCPStateID.Incarnam4Checkpoint || id == (int)TutorialCPStateID.Incarnam13Checkpoint;
    }

    public bool IsArena_TutorialStage()
    {
        return getCurrTutoCP != null && getCurrTutoCP.GetId() == (int)TutorialCPStateID.ArenaTrigger;
    }

    public bool IsVortex_TutorialStage()
    {
        return getCurrTutoCP != null && getCurrTutoCP.GetId() == (int)TutorialCPStateID.VortexTrigger;
    }

    /// <summary>True while the first battle's coaching runs.</summary>
    public bool IsIncarnam_1_Battle_TutorialStage()
    {
        return getCurrTutoCP != null && getCurrTutoCP.GetId() == (int)TutorialCPStateID.Incarnam1BattleCheckpoint
            && getCurrTutoCP.getCurSeq != null && getCurrTutoCP.getCurSeq.GetId() == (int)Incarnam1BattleCPState.SeqStateID.BattleScene;
    }

    /// <summary>The step of the battle coaching that the battle runs now.</summary>
    public Task getCurrentTask()
    {
        return getCurrTutoCP.getCurSeq.getTutorialTask();
    }

    /// <summary>Lets the player tap, or not: the UI camera takes the taps only while enabled.</summary>
    public void EnableTouch(bool enable)
    {
        Get<PopupService>().GetComponent<UICamera>().enabled = enable;
    }

    public void EnableTouchForBattleResult(bool enable)
    {
        EnableTouch(enable);
    }

    /// <summary>A screen-wide collider: the next tap anywhere is the step's action.</summary>
    public void ShowActionCollider()
    {
        Get<PopupService>().ShowActionCollider();
    }

    public bool IsArrowInMainScreenHidden
    {
        get { return m_arrowInMainScreenHidden; }
    }

    public void HideArrowInMainScreen()
    {
        m_arrowInMainScreenHidden = true;
        MainScreenSceneHandler mainScreen = FindObjectOfType<MainScreenSceneHandler>();
        if (mainScreen != null)
        {
            mainScreen.RefreshArrow();
        }
    }

    public void ShowArrowInMainScreen()
    {
        m_arrowInMainScreenHidden = false;
        MainScreenSceneHandler mainScreen = FindObjectOfType<MainScreenSceneHandler>();
        if (mainScreen != null)
        {
            mainScreen.RefreshArrow();
        }
    }

    /// <summary>Stops saving the player until a checkpoint is done, so that a step left half-way is played again.</summary>
    public void DisableSaving()
    {
        GameUtility.GetGameStateManager().SavingEnabled = false;
    }

    /// <summary>The first battle's party: the knight joins, with the potions of the levelling lesson and the material of the promotion lesson.</summary>
    public void InitTutorialCharacterData()
    {
        GamePlayer player = GameUtility.GetGamePlayer();
        if (!player.GetAllUnits().Values.Any(u => u.unit_id == KNIGHT_1))
        {
            player.AddUnit(KNIGHT_1, true, true, true);
            player.AddItem(GameConstant.TUTORIAL_POTION_ID, 3);
            player.AddItem(GameConstant.PROMOTION_MATERIAL_ID, 1);
        }
    }

    public void CompleteVillageTutorial()
    {
        SaveTriggerPointState((int)TutorialCPStateID.Village);
        changeCPState((int)FSM.CPState.PreventExit);
    }

    /// <summary>The start scene is done (its assets are there): its sequence ends.</summary>
    public void SetStartSceneFinishState()
    {
        getCurrTutoCP.getCurSeq.EndState();
    }
}

/*
 * Runs a scripted tutorial battle as a chain of numbered actions, each backed by a task in
 * m_actionTaskDict. Entering the state prepares the quest battle and an optional ally, then loads
 * the battle scene. Once the scene has loaded, it fires the action and UI-handler events. The
 * UI-handler callback builds the step tasks, which tutorial and battle code fetch through
 * getTutorialTask and getBattleActionTask according to the current action. Each step subscribes
 * onActionFin to a story, click or item event, and onActionFin unsubscribes it and advances the
 * action, while the coroutines poll the current action each frame to know when to stop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EvbeDor;
using UnityExtensions;

    public class Incarnam3BattleSeqState : TutorialSeqState
{
    /// <summary>
    /// The int values, starting at 0 in declaration order, are the keys of m_actionTaskDict, so
    /// reordering members changes the keys. Only four members get a task in assignMainUIHandler.
    /// </summary>
    public enum ActionID
    {
        ExplainIncarnam3 = 0,
        SetPoisonStatus,
        WaitForitemUse,
        OnItemUsed,
        IndicateItemBtn,
        IndicateAntidote,
        DoNothing,
    }

    private BattleMenuHandler m_battleMenuHandler;
    private PVEControl m_battlePveControl;
    private GameObject m_battleManager;
    /// <summary>
    /// Avatar buttons reported through onActionFin during WaitForitemUse, which DoOnItemUsed then
    /// skips. It is created in InitIncarnam3BattleState, so it stays null until the battle scene
    /// has loaded.
    /// </summary>
    private List<PlayerAvatarPushButtonHandler> m_itemUsedBtn;
    private bool m_isItemUsedTutorialCompleted = false;
    private MultiDownloader m_downloader;
    

    public Incarnam3BattleSeqState(TutorialCPstate tutorialState, int id, InstFSMManager FSM) : base(tutorialState, id, FSM)
    {
    }

    public override void onEnterState()
    {
        base.onEnterState();
        // Setup runs as a task because it may have to wait for the ally asset load before entering
        // battle.
        Task.Create(InitIncarnam3BattleStateData(), true);
    }

    //Preparing data for BattleScene
    private IEnumerator InitIncarnam3BattleStateData()
    {
        GameUtility.GetGamePlayer().GetBattleForQuest(GameConstant.TUTORIAL_INCARNAM_NODE_3, false);

        List<SocialPlayer> allies = GameUtility.GetGamePlayer().getAllies((ELEMENT_TYPE)GameUtility.GetGamePlayer().GetCurrentLeaderUnit().getMetaUnit().UnitElement, false);
        // Takes the first ally matching the leader's element, or null when there is none, and null
        // is still stored as the selected ally.
        SocialPlayer ally = allies.Count < 1 ? null : allies[0];
        GameUtility.GetGamePlayer().SetPVPData(GameConstant.KEY_SELECTED_ALLY, ally);

        D.Warn("[TUTORIAL] - Loading Incarnam3BattleSeqState data", false);

        // Without an ally leader the asset load is skipped and the battle is entered right away.
        if (ally != null && ally.leader != null)
        {
            uint allyUnitID = ally.leader.unit_id;
            D.Warn("Loading Ally unit data" + ally.leader.unit_id, false);
            int options = 6;
            Task thumbnailTask = Task.Create(Service.Get<UnitAssetService>().loadSingleUnitFlow(allyUnitID, options), true);
            yield return thumbnailTask.UntilDone;
        }

        //EnterBattle
        Service.Get<SceneService>().EnterBattleScene(true);
        // onEnterBattleScene removes itself when it runs, so it handles a single scene load.
        SceneService.OnPostSceneLoaded += onEnterBattleScene;

    }

    //Initial/Assigned Action for this state
    //invoked after entering battle scene
    private void InitIncarnam3BattleState()
    {
        TutorialSeqState.onAssignAction.InvokeEvent();
        TutorialSeqState.onAssignUIHandler.InvokeEvent();
        
        m_itemUsedBtn = new List<PlayerAvatarPushButtonHandler>();
    }

    public override void onExitState()
    {
        CleanUpPreviousAction(ActionID.DoNothing);
        SceneService.OnPostSceneLoaded -= onEnterBattleScene;
        SceneService.OnPreSceneLoaded -= onActionFin;
    }

    public override void EndState()
    {
    }

    public override void assignMainUIHandler(object[] mainUiHandlers)
    {
        // Handlers are read by position: 0 is the menu, 1 the PVE control and 2 the battle
        // manager, and a wrong type at a position becomes null through as.
        m_battleMenuHandler = mainUiHandlers[0] as BattleMenuHandler;
        m_battlePveControl = mainUiHandlers[1] as PVEControl;
        m_battleManager = mainUiHandlers[2] as GameObject;

        // Clearing first lets this run again without Add failing on duplicate keys.
        m_actionTaskDict.Clear();

        // The action is set before the tasks are added, so anything fetching a task already sees
        // ExplainIncarnam3.
        setAction((int)ActionID.ExplainIncarnam3);
        m_actionTaskDict.Add((int)ActionID.ExplainIncarnam3, Task.Create(this.DoExplainIncarnam3(), false));
        m_actionTaskDict.Add((int)ActionID.SetPoisonStatus, Task.Create(this.DoSetPoisonStatus(), false));
        m_actionTaskDict.Add((int)ActionID.IndicateItemBtn, Task.Create(this.DoIndicateItemBtn(), false));
        m_actionTaskDict.Add((int)ActionID.IndicateAntidote, Task.Create(this.DoIndicateAntidote(), false));
        
    }

    //clean up listener & UI based on ActionID
    private void CleanUpPreviousAction(ActionID currentID)
    {
        // Each step subscribes to a different event, so both are checked and the handler is only
        // removed where subscribers exist.
        if (ProjectCollisionBox.OnClicked != null && ProjectCollisionBox.OnClicked.GetInvocationList().Length >= 1)
        {
            ProjectCollisionBox.OnClicked -= onActionFin;
        }
        // Only the IndicateItemBtn step passes false when destroying the arrow layer; every other
        // step passes true.
        if (currentID == ActionID.IndicateItemBtn)
        {
            Service.Get<PopupService>().DestroyTutorialArrowLayer(false);
        }
        else
        {
            Service.Get<PopupService>().DestroyTutorialArrowLayer(true);
        }

        if (StoryTellingHandler.OnStoryTellingIsFin != null && StoryTellingHandler.OnStoryTellingIsFin.GetInvocationList().Length >= 1)
        {
            StoryTellingHandler.OnStoryTellingIsFin -= onActionFin;
        }

        
    }

    protected override void onActionFin(object[] param)
    {
        // The action is read before cleanup and the switch advances by one step, for example
        // ExplainIncarnam3 finishing moves to SetPoisonStatus, which getBattleActionTask then
        // hands to the battle.
        ActionID curID = (ActionID)getCurrentActionID;
        CleanUpPreviousAction(curID);

        switch (curID)
        {
            case ActionID.ExplainIncarnam3:
                setAction((int)ActionID.SetPoisonStatus);
                break;
            case ActionID.IndicateItemBtn:
                setAction((int)ActionID.IndicateAntidote);
                break;
                
            case ActionID.IndicateAntidote:
                setAction((int)ActionID.WaitForitemUse);
                break;
            case ActionID.WaitForitemUse:
                
                // param[0] is expected to be the used avatar's GameObject; its handler is
                // remembered so DoOnItemUsed can skip it.
                GameObject button = param[0] as GameObject; //player button
                m_itemUsedBtn.Add(button.GetComponent<PlayerAvatarPushButtonHandler>());
                setAction((int)ActionID.OnItemUsed);
                break;
            // SetPoisonStatus and OnItemUsed have no case, so a finish during them only cleans up.
            case ActionID.DoNothing:
                EndState();
                break;
        }
    }

    IEnumerator DoIndicateItemBtn()
    {
        // An item is used from a unit's avatar: the arrow points at the first one.
        Service.Get<PopupService>().ShowTutorialArrowLayer(m_battleMenuHandler.getPlayerAvatarPushButtonHandler(0).gameObject);
        ProjectCollisionBox.OnClicked += onActionFin;
        // Polls each frame, and a click reaching onActionFin changes the action, ending this
        // coroutine.
        while ((ActionID)getCurrentActionID == ActionID.IndicateItemBtn)
        {
            yield return null;
        }
    }
        
    public override Task getTutorialTask()
    {
        // DoNothing returns null before the lookup, and other actions without a task also give
        // null through the key check.
        if (getCurrentActionID == (int)ActionID.DoNothing)
        {
            //special case
            return null;
        }

        Task task = null;
        if (m_actionTaskDict.ContainsKey(getCurrentActionID))
        {
            task = m_actionTaskDict[getCurrentActionID];
        }
        return task;
    }

    public override Task getBattleActionTask()
    {
        //just like a bridage for Battle & Tuto
        switch ((ActionID)getCurrentActionID)
        {
            //Activating *
            case ActionID.SetPoisonStatus:
            case ActionID.IndicateItemBtn:
                // Only these two steps are handed to the battle side, and direct indexing requires
                // their keys to be present.
                return m_actionTaskDict[getCurrentActionID];

            //or Activating *

            case ActionID.WaitForitemUse:
            case ActionID.OnItemUsed:
            default:
                return null;
        }
    }

    IEnumerator DoIndicateAntidote()
    {
        // DoWaitForItemUse sets IndicateAntidote, waits for it to end and then runs DoOnItemUsed,
        // so this task finishes only after the item step.
        yield return Service.Get<TutorialService>().StartTask(DoWaitForItemUse()).UntilDone;
    }

    IEnumerator DoExplainIncarnam3()
    {
        setAction((int)ActionID.ExplainIncarnam3);
        Service.Get<PopupService>().ShowStoryTellingLayer("NPC_0002", "TUTORIAL_BATTLE_EXPLAIN_TEXT");
        // The story layer's finish event ends this step through onActionFin.
        StoryTellingHandler.OnStoryTellingIsFin += onActionFin;
        while ((ActionID)getCurrentActionID == ActionID.ExplainIncarnam3)
        {
            yield return null;
        }
        
    }


    IEnumerator DoWaitForItemUse()
    {
        setAction((int)ActionID.IndicateAntidote);
        while ((ActionID)getCurrentActionID == ActionID.IndicateAntidote)
        {
            yield return null;
        }

        // Reached once onActionFin turns IndicateAntidote into WaitForitemUse.
        yield return Service.Get<TutorialService>().StartTask(DoOnItemUsed()).UntilDone;
    }

    IEnumerator DoOnItemUsed()
    {
        PlayerAvatarPushButtonHandler avatarBtn = null;
        // Scans avatar slots 5 down to 0 and stops at the first holding a unit not yet reported
        // used, spending one frame per skipped slot; with slots 5 and 4 empty and 3 filled, it
        // waits two frames and breaks at 3. If no slot qualifies the loop just ends, and either
        // way the step completes.
        for (int itr = 5; itr >= 0; itr--)
        {
            avatarBtn = m_battleMenuHandler.getPlayerAvatarPushButtonHandler(itr);
            if (avatarBtn.hasUnit && ! m_itemUsedBtn.Contains(avatarBtn))
            {
                break;
            }
            yield return null;
        }

        m_isItemUsedTutorialCompleted = true;
        // A plain call, not a coroutine, so the reward-scene wait is started from here and this
        // coroutine then ends.
        DoWaitTillBattleSceneFinished();
    }


    IEnumerator DoSetPoisonStatus()
    {
        List<GameObject> players = m_battleManager.GetComponent<PVEUnitHandler>().getUnitList(UNIT_SIDE.PLAYER);
        foreach (GameObject player in players)
        {
            if (player != null)
            {
                int currHP = player.GetComponent<PlayerUnitData>().currentHP;
                int maxHP = player.GetComponent<PlayerUnitData>().maxHp;
                // With units at 100/100 and 80/100, the first resets this step's task and the
                // second moves on to IndicateItemBtn.
                if (currHP != maxHP)
                {
                    List<GameObject> playerUnitList = m_battleManager.GetComponent<PVEUnitHandler>().getUnitList(UNIT_SIDE.PLAYER);
                    // Works on a freshly fetched unit list, keeping only the damaged player in it.
                    playerUnitList.RemoveAll(unit => !unit.Equals(player));

                    setAction((int)ActionID.IndicateItemBtn);
                    break;
                }
                else
                {
                    // Replaces the task under the same key with a new enumerator, so the next
                    // getBattleActionTask for SetPoisonStatus runs the HP check again from the
                    // start.
                    m_actionTaskDict.Remove((int)ActionID.SetPoisonStatus);
                    m_actionTaskDict.Add((int)ActionID.SetPoisonStatus, Task.Create(this.DoSetPoisonStatus(), false));
                }
            }
        }
        yield return null;
    }

    //function to be called if battle scene entered
    //battle scene on top of the scene
    private void onEnterBattleScene(params object[] param)
    {
        // Unsubscribing first keeps later scene loads from running the setup again.
        SceneService.OnPostSceneLoaded -= onEnterBattleScene;
        Service.Get<PopupService>().Blocking.SetActive(false);
        InitIncarnam3BattleState();
    }

    private void DoWaitTillBattleSceneFinished()
    {
        BattleRewardSceneNewHandler battleReward = GameObject.FindObjectOfType<BattleRewardSceneNewHandler>();
        if (battleReward == null)
        {
            // While no reward handler exists, DoWaitTillFindSelectedType runs on the
            // TutorialService, and its callback re-enters this method, which looks again and calls
            // EndState once the handler is found.
            Service.Get<TutorialService>().StartCoroutine(DoWaitTillFindSelectedType<BattleRewardSceneNewHandler>(delegate (object[] action)
            {
                DoWaitTillBattleSceneFinished();
            }));        
        }
        else
        {
            EndState();
        }
    }
}

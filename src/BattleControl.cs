using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EvbeDor;
using UnityEngine;

/// <summary>
/// Runs a battle on the battle manager: battleTask holds its states one after another; the running state takes the
/// battle UI's input. It keeps the turn, the order of the units in a turn and what was cast.
/// </summary>
public class BattleControl : MonoBehaviour
{
    public const float COMBO_EFFECT_TIME = 0.3f;

    public LinkListTask battleTask;
    public int turn;
    public int comboCastedCount;
    public List<int> skillsCastedWithinOneTurn = new List<int>();

    protected virtual void Awake()
    {
        battleTask = new LinkListTask(this);
        Service.Get<BattleService>().battleManager = gameObject;
    }

    public StateTask currentState
    {
        get { return battleTask.currentTask as StateTask; }
    }

    /// <summary>The standing units in the order they act this turn: the highest DEX first.</summary>
    public List<GameObject> generateUnitForOneTurn()
    {
        return GetComponent<BattleUnitHandler>().allUnitsList
            .Where(unit => unit != null && !unit.GetComponent<BattleUnitData>().isKOed)
            .OrderByDescending(unit => unit.GetComponent<BattleUnitData>().DEX.getValue(null))
            .ThenBy(unit => unit.GetComponent<BattleUnitData>().unitSide)
            .ThenBy(unit => unit.GetComponent<BattleUnitData>().formationIndex)
            .ToList();
    }

    public void resetSkillCastedList()
    {
        skillsCastedWithinOneTurn.Clear();
    }

    public void addSkillToSkillCastedList(int skillId)
    {
        skillsCastedWithinOneTurn.Add(skillId);
    }

    public void addSkillToSkillCastedList(List<int> skillIdList)
    {
        skillsCastedWithinOneTurn.AddRange(skillIdList);
    }

    public void onPassiveSkillTriggered(Task passiveSkillTask)
    {
        if (passiveSkillTask != null && currentState != null)
        {
            currentState.onPassiveSkillTriggered(passiveSkillTask);
        }
    }

    public void onPlayerKO(GameObject koUnit)
    {
        GetComponent<TreasureBoxHandler>().onUnitKO(koUnit);
        if (currentState != null)
        {
            currentState.onPlayerKO(koUnit);
        }
    }

    public void setBattleSpeed(int speed)
    {
        Time.timeScale = speed;
    }

    public void pause()
    {
        battleTask.Pause();
    }

    public void unPause()
    {
        battleTask.UnPause();
    }

    public IEnumerator waitForComboEffectFlow()
    {
        for (float time = 0; time < COMBO_EFFECT_TIME; time += Time.deltaTime)
        {
            yield return null;
        }
    }

    /// <summary>As a wave is won, the side's standing units recover HP by their REC, and some MP.</summary>
    public IEnumerator hpMpGainOnBattleEndFlow(UNIT_SIDE side)
    {
        ParallelTasks gainTask = new ParallelTasks(this);
        foreach (GameObject unit in GetComponent<BattleUnitHandler>().getUnitList(side).Where(unit => !unit.GetComponent<BattleUnitData>().isKOed))
        {
            BattleUnitData unitData = unit.GetComponent<BattleUnitData>();
            int heal = Mathf.FloorToInt(unitData.getRecover(null));
            unit.GetComponent<BattleUnitControl>().updateUnitHpWithHeal(heal);
            unitData.increaseMP(0, BattleUnitControl.MP_WHEN_HIT);
            gainTask.addTask(new JumpingNumberTask(unit, JumpingNumType.RECOVER_HP, heal));
        }
        yield return gainTask.UntilDone;
    }

    public IEnumerator removeStatusOverTimeFlow(UNIT_SIDE side)
    {
        foreach (GameObject unit in GetComponent<BattleUnitHandler>().getUnitList(side))
        {
            unit.GetComponent<BattleUnitData>().removeAllTurnBaseStatus();
        }
        yield return null;
    }
}

/// <summary>
/// A quest's battle: it starts with the boss fight of the tutorial, the quest left in the middle, or the quest from
/// its first wave. It keeps the combos formed, whose units cannot join another.
/// </summary>
public class PVEControl : BattleControl
{
    public List<OneComboTask> formedComboList = new List<OneComboTask>();

    void Start()
    {
        BattleService battleService = Service.Get<BattleService>();
        BattleData battle = GameUtility.GetGamePlayer().GetBattleData();
        if (battleService.isBossFight)
        {
            battleTask.addTask(new EnteringBossFightTask(gameObject));
        }
        else if (battleService.isResume && battle.resumeData != null)
        {
            battleTask.addTask(new ResumeQuestStateTask(gameObject, battle.resumeData));
        }
        else
        {
            battleTask.addTask(new EnteringQuestStateTask(gameObject));
        }
        battleTask.Start();
    }

    public bool isInFormedCombo(GameObject unit)
    {
        return formedComboList.Exists(combo => combo.actionUnitList.Contains(unit));
    }

    /// <summary>The wave fought now, from 1.</summary>
    public int GetCurrentWave()
    {
        return GetComponent<StageHandler>().currentStageIndex + 1;
    }

    /// <summary>Leaves the quest in the middle: the wave and the squad's HP and MP are kept to resume it.</summary>
    public void quitQuest()
    {
        RecordResumeData();
        battleTask.Kill();
        Time.timeScale = 1;
        Service.Get<PVEAssetLoadingService>().onPlayerQuitBattle(false);
        Service.Get<SceneService>().EnterMainScreen(true);
    }

    /// <summary>Keeps the wave and the squad's HP and MP in the quest's battle, to resume it.</summary>
    public void RecordResumeData()
    {
        BattleResumeData resumeData = new BattleResumeData { currentWave = GetComponent<StageHandler>().currentStageIndex };
        Dictionary<int, GameObject> playerUnitsMap = GetComponent<BattleUnitHandler>().playerUnitsMap;
        for (int i = 0; i < BattleUnitHandler.FORMATION_SIZE; i++)
        {
            UnitResumeData unitResumeData = new UnitResumeData();
            if (playerUnitsMap.ContainsKey(i))
            {
                BattleUnitData unitData = playerUnitsMap[i].GetComponent<BattleUnitData>();
                unitResumeData.isEmpty = false;
                unitResumeData.currentHP = unitData.HPPercent;
                unitResumeData.currentMP = unitData.MPPercent;
            }
            resumeData.unitResumeDataList.Add(unitResumeData);
        }
        GameUtility.GetGamePlayer().GetBattleData().resumeData = resumeData;
    }
}

/// <summary>An arena battle against another player's formation, fought by itself; its result goes to the server.</summary>
public class PVPControl : BattleControl
{
    public const float TIME_LIMIT = 90f;

    void Start()
    {
        BattleUnitHandler unitHandler = GetComponent<BattleUnitHandler>();
        battleTask.addTask(unitHandler.loadPlayerFlow());
        battleTask.addTask(unitHandler.loadOpponentFlow(0));
        battleTask.addTask(unitHandler.applyPassiveBuffFlow(UNIT_SIDE.PLAYER));
        battleTask.addTask(unitHandler.applyPassiveBuffFlow(UNIT_SIDE.OPPONENT));
        battleTask.addTask(startFlow());
        battleTask.Start();
    }

    protected IEnumerator startFlow()
    {
        Service.Get<BattleService>().battleUI.initBattleUI(GetComponent<BattleUnitHandler>().playerUnitsMap, false, false);
        Service.Get<BattleService>().battleUI.startTimer(TIME_LIMIT);
        battleTask.addTask(new PVPCombatFlowStateTask(gameObject));
        yield return null;
    }

    /// <summary>True when the player's side won: all opponents down, or more of them down when time ran out.</summary>
    public bool isWin
    {
        get
        {
            BattleUnitHandler unitHandler = GetComponent<BattleUnitHandler>();
            int playerDown = unitHandler.getUnitList(UNIT_SIDE.PLAYER).Count(unit => unit.GetComponent<BattleUnitData>().isKOed);
            int opponentDown = unitHandler.getUnitList(UNIT_SIDE.OPPONENT).Count(unit => unit.GetComponent<BattleUnitData>().isKOed);
            return !unitHandler.areAllUnitsInKOState(UNIT_SIDE.PLAYER) && (unitHandler.areAllUnitsInKOState(UNIT_SIDE.OPPONENT) || opponentDown > playerDown);
        }
    }

    /// <summary>The battle's outcome as the server takes it.</summary>
    public Dictionary<string, object> createArenaData()
    {
        return new Dictionary<string, object>
        {
            { "opponent_id", Service.Get<BattleService>().arenaOpponentId },
            { "win", isWin },
            { "turn", turn },
            { "damage", GetComponent<PlayerStatisticData>().totalDamage },
        };
    }

    public PVPResult CreatePVPResult()
    {
        PVPEndBattleResponse response = GameUtility.GetGamePlayer().GetPVPData(GameConstant.KEY_ARENA_END_BATTLE_RESPONSE) as PVPEndBattleResponse;
        return new PVPResult { isWin = response.win, pointsGained = response.points_gained, totalPoints = response.arena_points };
    }
}

/// <summary>The arena's answer to a battle's end.</summary>
public class PVPEndBattleResponse
{
    public bool win;
    public int points_gained;
    public int arena_points;
}

/// <summary>An arena battle's outcome as its result popup shows it.</summary>
public class PVPResult
{
    public bool isWin;
    public int pointsGained;
    public int totalPoints;
}

/// <summary>
/// The units of a battle: the player's squad by formation slot and the opponents, loaded onto the field, and who a
/// skill's target bits pick. Opponents are the arena opponent's formation; PVEUnitHandler loads a stage's monsters.
/// </summary>
public class BattleUnitHandler : MonoBehaviour
{
    public const int FORMATION_SIZE = 6;
    // The target bits of ProcessData.TargetType.
    public const int SINGLE_ENEMY = 1, ALL_ENEMIES_BIT = 2, SINGLE_ALLY = 4, ALL_ALLIES = 8, KO_ALLIES = 16, COMBO_ENEMIES = 32, SELF = 0x10000;
    public const int ALL_ENEMIES = ALL_ENEMIES_BIT | COMBO_ENEMIES;
    public const int ENEMY_TARGETS = SINGLE_ENEMY | ALL_ENEMIES;
    public const int ALLY_TARGETS = SINGLE_ALLY | ALL_ALLIES | KO_ALLIES | SELF;

    public List<GameObject> allUnitsList = new List<GameObject>();
    public List<GameObject> playerUnitsList = new List<GameObject>();
    public Dictionary<int, GameObject> playerUnitsMap = new Dictionary<int, GameObject>();
    protected Dictionary<int, GameObject> m_opponentUnitsMap = new Dictionary<int, GameObject>();

    public List<GameObject> getUnitList(UNIT_SIDE side)
    {
        return allUnitsList.Where(unit => unit != null && unit.GetComponent<BattleUnitData>().unitSide == side).ToList();
    }

    public Dictionary<int, GameObject> getUnitMap(UNIT_SIDE side)
    {
        return side == UNIT_SIDE.PLAYER ? playerUnitsMap : m_opponentUnitsMap;
    }

    public GameObject getUnitFromFormationIndex(UNIT_SIDE side, int formationIndex)
    {
        GameObject unit;
        return getUnitMap(side).TryGetValue(formationIndex, out unit) ? unit : null;
    }

    /// <summary>
    /// The units that target bits pick for an owner: one enemy (a taunting one first, else the front one; any other
    /// unit when the owner is confused), all enemies, the weakest ally, all allies, the fallen allies, the owner.
    /// The fallen are left out unless asked for; a single target is kept when several are not wanted.
    /// </summary>
    public List<GameObject> getTarget(GameObject owner, int targetType, bool includeKOed = false, bool isMultipleTarget = true)
    {
        BattleUnitData ownerData = owner.GetComponent<BattleUnitData>();
        UNIT_SIDE enemySide = ownerData.unitSide == UNIT_SIDE.PLAYER ? UNIT_SIDE.OPPONENT : UNIT_SIDE.PLAYER;
        List<GameObject> enemies = getUnitList(enemySide).Where(unit => includeKOed || !unit.GetComponent<BattleUnitData>().isKOed).ToList();
        List<GameObject> allies = getUnitList(ownerData.unitSide).Where(unit => !unit.GetComponent<BattleUnitData>().isKOed).ToList();
        List<GameObject> targetList = new List<GameObject>();
        if ((targetType & SELF) != 0)
        {
            targetList.Add(owner);
        }
        if ((targetType & SINGLE_ENEMY) != 0 && enemies.Count > 0)
        {
            if (ownerData.isConfused)
            {
                List<GameObject> anyone = enemies.Concat(allies).Where(unit => unit != owner).ToList();
                targetList.Add(anyone[Random.Range(0, anyone.Count)]);
            }
            else
            {
                targetList.Add(enemies.FirstOrDefault(unit => unit.GetComponent<BattleUnitData>().isTaunting) ?? enemies.OrderBy(unit => unit.GetComponent<BattleUnitData>().formationIndex).First());
            }
        }
        if ((targetType & ALL_ENEMIES) != 0)
        {
            targetList.AddRange(enemies);
        }
        if ((targetType & SINGLE_ALLY) != 0 && allies.Count > 0)
        {
            targetList.Add(allies.OrderBy(unit => unit.GetComponent<BattleUnitData>().HPPercent).First());
        }
        if ((targetType & ALL_ALLIES) != 0)
        {
            targetList.AddRange(allies);
        }
        if ((targetType & KO_ALLIES) != 0)
        {
            targetList.AddRange(getUnitList(ownerData.unitSide).Where(unit => unit.GetComponent<BattleUnitData>().isKOed));
        }
        targetList = targetList.Distinct().ToList();
        if (!isMultipleTarget && targetList.Count > 1)
        {
            targetList.RemoveRange(1, targetList.Count - 1);
        }
        return targetList;
    }

    /// <summary>The player's squad by slot: the boss fight's party in the tutorial's boss fight.</summary>
    public virtual IEnumerator loadPlayerFlow()
    {
        bool isBossFight = Service.Get<BattleService>().isBossFight;
        List<Unit> squad = isBossFight ? GameUtility.GetPlayerUnitsForStartBossBattle() : GameUtility.GetGamePlayer().GetSquadUnits();
        yield return Task.Create(loadUnitAssetsFlow(squad.Where(unit => unit != null).Select(unit => unit.unit_id))).UntilDone;
        for (int i = 0; i < squad.Count && i < FORMATION_SIZE; i++)
        {
            if (squad[i] != null)
            {
                createUnit(squad[i], UNIT_SIDE.PLAYER, i, isBossFight ? typeof(BossFightUnitData) : typeof(PlayerUnitData));
            }
        }
        yield return null;
    }

    public virtual IEnumerator loadOpponentFlow(int stageIndex)
    {
        List<Unit> formation = Service.Get<BattleService>().arenaOpponent;
        yield return Task.Create(loadUnitAssetsFlow(formation.Select(unit => unit.unit_id))).UntilDone;
        for (int i = 0; i < formation.Count && i < FORMATION_SIZE; i++)
        {
            createUnit(formation[i], UNIT_SIDE.OPPONENT, i, typeof(PlayerUnitData));
        }
        yield return null;
    }

    /// <summary>Loads the units' prefabs from their bundles, all at once, before the units are placed.</summary>
    protected IEnumerator loadUnitAssetsFlow(IEnumerable<uint> unitIds)
    {
        foreach (Task load in unitIds.Distinct().Select(id => Task.Create(Service.Get<UnitAssetService>().loadSingleUnitFlow(id, (int)UNIT_RESOURCE_OPTION.PREFAB))).ToList())
        {
            yield return load.UntilDone;
        }
    }

    /// <summary>Puts a monster on the field in its slot.</summary>
    public GameObject initOpponent(MobData mobData, bool placeOnField)
    {
        System.Type dataType = Service.Get<BattleService>().isBossFight ? typeof(BossFightUnitData) : typeof(BattleUnitData);
        GameObject unit = createUnit(mobData.createUnit(), UNIT_SIDE.OPPONENT, mobData.formationID, dataType);
        unit.GetComponent<BattleUnitData>().unitData.unit = mobData.meta;
        return unit;
    }

    /// <summary>A unit's object on the field with its parts, in its slot of its side, replacing the slot's fallen unit.</summary>
    protected GameObject createUnit(Unit unit, UNIT_SIDE side, int formation, System.Type dataType)
    {
        GameObject go = new GameObject((side == UNIT_SIDE.PLAYER ? "Player" : "Enemy") + formation + " " + unit.GetName(),
            dataType, typeof(BattleUnitControl), typeof(BattleUnitView), typeof(AnimationPlayer), typeof(LoopStatusEffectPool), typeof(TaskPool));
        go.transform.SetParent(transform);
        GameObject model = Instantiate(Service.Get<UnitAssetService>().getBattleAsset(unit.unit_id)) as GameObject;
        model.name = "Model";
        model.transform.SetParent(go.transform);
        BattleUnitData data = go.GetComponent<BattleUnitData>();
        go.layer = (int)PriritraLayer.Unit;
        data.init(unit, side, formation);
        if (data.attackType == Attack_Type.Caster)
        {
            go.AddComponent<HeroicRushBuilder>();
            for (int i = 0; data.AIList != null && i < data.AIList.Count; i++)
            {
                go.AddComponent<PassiveSkillBuilder>().skillID = i;
            }
        }
        else if (side == UNIT_SIDE.PLAYER)
        {
            go.AddComponent<CharactorSilhouette>();
        }
        Dictionary<int, GameObject> unitMap = getUnitMap(side);
        if (unitMap.ContainsKey(formation))
        {
            allUnitsList.Remove(unitMap[formation]);
            playerUnitsList.Remove(unitMap[formation]);
            Destroy(unitMap[formation]);
        }
        unitMap[formation] = go;
        allUnitsList.Add(go);
        if (side == UNIT_SIDE.PLAYER)
        {
            playerUnitsList.Add(go);
        }
        go.transform.position = GetComponent<TerrainHandler>().getCurrentUnitStopPos(go);
        go.GetComponent<AnimationPlayer>().play(UnitAnimName.IDLE, true);
        go.GetComponent<BattleUnitView>().updateIconsAvatarStatus();
        return go;
    }

    public Task removeAllUnitTask(UNIT_SIDE side)
    {
        return new Task(this, removeAllUnitFlow(side), false);
    }

    protected IEnumerator removeAllUnitFlow(UNIT_SIDE side)
    {
        foreach (GameObject unit in getUnitList(side))
        {
            allUnitsList.Remove(unit);
            playerUnitsList.Remove(unit);
            Destroy(unit);
        }
        getUnitMap(side).Clear();
        yield return null;
    }

    public void triggerOverTimeEffect(Trigger_Point triggerPoint)
    {
        foreach (GameObject unit in allUnitsList.Where(unit => unit != null && !unit.GetComponent<BattleUnitData>().isKOed).ToList())
        {
            unit.GetComponent<BattleUnitData>().triggerStatusOverTime(triggerPoint);
        }
    }

    public IEnumerator triggerOverTimeEffectFlow(Trigger_Point triggerPoint)
    {
        triggerOverTimeEffect(triggerPoint);
        yield return null;
    }

    /// <summary>Gives the side's units what they have for the whole battle, and waits for it.</summary>
    public IEnumerator applyPassiveBuffFlow(UNIT_SIDE side)
    {
        ParallelTasks buffTask = new ParallelTasks(this);
        foreach (GameObject unit in getUnitList(side))
        {
            buffTask.addTask(unit.GetComponent<BattleUnitData>().generatePassiveBuffTask());
        }
        yield return buffTask.UntilDone;
    }

    public bool areAllUnitsInKOState(UNIT_SIDE side)
    {
        return getUnitList(side).All(unit => unit.GetComponent<BattleUnitData>().isKOed);
    }

    public Task waitForAllUnitsMoveBackFinishTask()
    {
        return new Task(this, waitForAllUnitsFlow(false), false);
    }

    /// <summary>Waits until every unit is back in place and has nothing playing left, its fall included.</summary>
    public Task waitForAllUnitsFinishedTask()
    {
        return new Task(this, waitForAllUnitsFlow(true), false);
    }

    protected IEnumerator waitForAllUnitsFlow(bool waitForTasks)
    {
        foreach (GameObject unit in allUnitsList.Where(unit => unit != null).ToList())
        {
            yield return unit.GetComponent<BattleUnitControl>().waitForMoveBackFinishFlow();
            while (waitForTasks && unit != null && !unit.GetComponent<TaskPool>().isEmpty)
            {
                yield return null;
            }
        }
    }
}

/// <summary>The units of a quest's battle: the ally picked fights beside the squad, the opponents are the monsters of the quest's stages.</summary>
public class PVEUnitHandler : BattleUnitHandler
{
    public override IEnumerator loadPlayerFlow()
    {
        yield return Task.Create(base.loadPlayerFlow()).UntilDone;
        SocialPlayer ally = GameUtility.GetGamePlayer().GetPVPData(GameConstant.KEY_SELECTED_ALLY) as SocialPlayer;
        if (ally != null && !Service.Get<BattleService>().isBossFight)
        {
            yield return Task.Create(loadUnitAssetsFlow(new[] { ally.leader.unit_id })).UntilDone;
            createUnit(ally.leader, UNIT_SIDE.PLAYER, FORMATION_SIZE - 1, typeof(PlayerUnitData));
        }
    }

    public override IEnumerator loadOpponentFlow(int stageIndex)
    {
        StageData stage = GetComponent<StageHandler>().getStageData(stageIndex);
        MMobUnitData[] metas = stage.m_mobs.Take(FORMATION_SIZE).Select(id => GameUtility.GetMetaManager().GetMetaObject(id, "monster_data") as MMobUnitData).ToArray();
        yield return Task.Create(loadUnitAssetsFlow(metas.Where(meta => meta != null).Select(meta => meta.DisplayUnit))).UntilDone;
        for (int i = 0; i < metas.Length; i++)
        {
            if (metas[i] != null)
            {
                initOpponent(new MobData(metas[i]) { formationID = i, level = stage.m_mobLevel }, true);
            }
        }
        yield return null;
    }
}

/// <summary>A stage of a quest: a wave of monsters, the last one perhaps the final boss.</summary>
public class StageData
{
    public StageType m_stageType;
    public uint[] m_mobs;
    public int m_mobLevel;
}

/// <summary>The stages of the quest being fought, from stage_data, and the one fought now; and the music of the quest.</summary>
public class StageHandler : MonoBehaviour
{
    public string stageBGM = "BGM_STAGE";
    public string bossBGM = "BGM_BOSS";
    protected List<StageData> m_stageList = new List<StageData>();

    public int currentStageIndex { get; set; }

    void Awake()
    {
        BattleData battle = GameUtility.GetGamePlayer().GetBattleData();
        MetaTable<MStageData> stageTable = GameUtility.GetMetaManager().GetMetaTable("stage_data") as MetaTable<MStageData>;
        if (battle != null && stageTable != null)
        {
            m_stageList = stageTable.data.Values.Where(stage => stage.QuestId == battle.qid).OrderBy(stage => stage.ID)
                .Select(stage => new StageData { m_stageType = stage.StageType, m_mobs = stage.Mobs, m_mobLevel = stage.MobLevel }).ToList();
        }
    }

    public int stageCount
    {
        get { return m_stageList.Count; }
    }

    public StageData getStageData(int stageIndex)
    {
        return m_stageList[stageIndex];
    }

    public StageData getCurrentStageData()
    {
        return m_stageList[currentStageIndex];
    }

    public StageData getNextStageData()
    {
        return currentStageIndex + 1 < m_stageList.Count ? m_stageList[currentStageIndex + 1] : null;
    }

    public void increaseStageIndex()
    {
        currentStageIndex++;
    }
}

/// <summary>The ground of the battle: the units' places at the node of the way they stand at, and the walks to the next.</summary>
public class TerrainHandler : MonoBehaviour
{
    public const float NODE_DISTANCE = 20f, WALK_TIME = 0.5f;

    protected int m_node;

    public void initTerrains(int startNode)
    {
        m_node = startNode;
    }

    /// <summary>Where a unit stands at the current node: the player's side on the left, in two rows of three.</summary>
    public Vector3 getCurrentUnitStopPos(GameObject unit)
    {
        BattleUnitData data = unit.GetComponent<BattleUnitData>();
        float side = data.unitSide == UNIT_SIDE.PLAYER ? -1f : 1f;
        return new Vector3(m_node * NODE_DISTANCE + side * (3f + data.formationIndex / 3 * 1.5f), data.formationIndex % 3 * 1.5f, 0f);
    }

    /// <summary>The player's units walk on to the next node; the opponents stand there.</summary>
    public Task generateMoveToNextTask()
    {
        return new Task(this, walkFlow(1), false);
    }

    /// <summary>The player's units walk in to their places.</summary>
    public Task generateMoveInTask()
    {
        return new Task(this, walkFlow(0), false);
    }

    protected IEnumerator walkFlow(int nodes)
    {
        m_node += nodes;
        BattleUnitHandler unitHandler = GetComponent<BattleUnitHandler>();
        updateOpponentResumePosition();
        Dictionary<GameObject, Vector3> starts = unitHandler.playerUnitsList.ToDictionary(unit => unit, unit => unit.transform.position - new Vector3(nodes == 0 ? NODE_DISTANCE / 2 : 0f, 0f, 0f));
        for (float time = 0; time < WALK_TIME; time += Time.deltaTime)
        {
            foreach (KeyValuePair<GameObject, Vector3> start in starts)
            {
                start.Key.transform.position = Vector3.Lerp(start.Value, getCurrentUnitStopPos(start.Key), time / WALK_TIME);
            }
            yield return null;
        }
        foreach (GameObject unit in starts.Keys)
        {
            unit.transform.position = getCurrentUnitStopPos(unit);
        }
    }

    /// <summary>Puts the opponents in their places at the current node.</summary>
    public void updateOpponentResumePosition()
    {
        foreach (GameObject unit in GetComponent<BattleUnitHandler>().getUnitList(UNIT_SIDE.OPPONENT))
        {
            unit.transform.position = getCurrentUnitStopPos(unit);
        }
    }
}

/// <summary>The battle's cameras: the moving one, the still one of the field, and the mask of a combo's cut-in.</summary>
public class CameraHandler : MonoBehaviour
{
    public Camera camera3D;
    public Camera staticCamera;
    protected GameObject m_comboMask;

    void Awake()
    {
        camera3D = gameObject.AddChild("Camera3D").AddComponent<Camera>();
        camera3D.gameObject.AddComponent<CameraVibrationControl>();
        staticCamera = gameObject.AddChild("StaticCamera").AddComponent<Camera>();
        m_comboMask = gameObject.AddChild("ComboMask");
        m_comboMask.SetActive(false);
        BattleService battleService = Service.Get<BattleService>();
        battleService.battleCamera = camera3D.gameObject;
        battleService.cameraVibrationControl = camera3D.GetComponent<CameraVibrationControl>();
    }

    public void enableComboMask(bool enable)
    {
        m_comboMask.SetActive(enable);
    }
}

/// <summary>Shakes the battle camera.</summary>
public class CameraVibrationControl : MonoBehaviour
{
    public const float VIBRATION_TIME = 0.2f;

    public Task generateSingleVibrationTask()
    {
        return new Task(this, vibrationFlow(), false);
    }

    protected IEnumerator vibrationFlow()
    {
        Vector3 origin = transform.position;
        for (float time = 0; time < VIBRATION_TIME; time += Time.deltaTime)
        {
            transform.position = origin + new Vector3(Random.Range(-0.1f, 0.1f), Random.Range(-0.1f, 0.1f), 0f);
            yield return null;
        }
        transform.position = origin;
    }
}

/// <summary>The battle's prefabs: a combo's orb by its buff, and the charge effect of each element (blank placeholders).</summary>
public class BattlePrefabPool : MonoBehaviour
{
    protected Dictionary<COMBO_BUFF_TYPE, GameObject> m_projectiles = new Dictionary<COMBO_BUFF_TYPE, GameObject>();
    protected Dictionary<ELEMENT_TYPE, GameObject> m_chargeEffects = new Dictionary<ELEMENT_TYPE, GameObject>();

    void Awake()
    {
        foreach (COMBO_BUFF_TYPE buffType in System.Enum.GetValues(typeof(COMBO_BUFF_TYPE)))
        {
            GameObject projectile = gameObject.AddChild("ComboOrb_" + buffType);
            projectile.AddComponent<MagicOrb>();
            m_projectiles[buffType] = projectile;
        }
        foreach (ELEMENT_TYPE element in System.Enum.GetValues(typeof(ELEMENT_TYPE)))
        {
            m_chargeEffects[element] = gameObject.AddChild("ChargeFx_" + element);
        }
    }

    public GameObject getComboProjectilePrefab(COMBO_BUFF_TYPE buffType)
    {
        return m_projectiles[buffType];
    }

    public GameObject getComboChargeEffectPrefab(ELEMENT_TYPE elementType)
    {
        return m_chargeEffects[elementType];
    }
}

/// <summary>The heroic rush's camera effects: the "saya" flash on the caster and the speed lines.</summary>
public class HeroicRushCameraHandler : MonoBehaviour
{
    public const float SAYA_TIME = 0.2f;
    protected GameObject m_speedLines;

    void Awake()
    {
        m_speedLines = gameObject.AddChild("SpeedLines");
        m_speedLines.SetActive(false);
    }

    public Task generateSayaEffectTask(GameObject actionUnit, bool withSpeedLines = false)
    {
        return new Task(this, sayaFlow(actionUnit, withSpeedLines), false);
    }

    protected IEnumerator sayaFlow(GameObject actionUnit, bool withSpeedLines)
    {
        m_speedLines.SetActive(withSpeedLines || m_speedLines.activeSelf);
        GameObject saya = actionUnit.AddChild("FXw_Saya");
        for (float time = 0; time < SAYA_TIME; time += Time.deltaTime)
        {
            yield return null;
        }
        Destroy(saya);
    }

    public IEnumerator stopSpeedLineFlow()
    {
        m_speedLines.SetActive(false);
        yield return null;
    }
}

/// <summary>Auto battle in a quest: while on, the units' heroic rushes go off as soon as their MP is full.</summary>
public class PVEAutoBattleHandler : MonoBehaviour
{
    void Awake()
    {
        enabled = false;
    }

    void Update()
    {
        tryTriggerHeroicRush();
    }

    /// <summary>Sends the rushes that are ready, while there are opponents standing.</summary>
    public void tryTriggerHeroicRush()
    {
        StateTask state = GetComponent<BattleControl>().currentState;
        if (state == null || GetComponent<BattleUnitHandler>().areAllUnitsInKOState(UNIT_SIDE.OPPONENT))
        {
            return;
        }
        foreach (GameObject unit in GetComponent<BattleUnitHandler>().playerUnitsList.ToList())
        {
            state.onTryHeroicRush(unit);
        }
    }
}

/// <summary>The arena fights by itself: both sides' heroic rushes go off as soon as their MP is full.</summary>
public class PVPAutoBattleHandler : MonoBehaviour
{
    void Awake()
    {
        enabled = false;
    }

    void Update()
    {
        StateTask state = GetComponent<BattleControl>().currentState;
        BattleUnitHandler unitHandler = GetComponent<BattleUnitHandler>();
        if (state == null || unitHandler.areAllUnitsInKOState(UNIT_SIDE.PLAYER) || unitHandler.areAllUnitsInKOState(UNIT_SIDE.OPPONENT))
        {
            return;
        }
        foreach (GameObject unit in unitHandler.allUnitsList.ToList())
        {
            BattleUnitData data = unit.GetComponent<BattleUnitData>();
            if (!data.isKOed && !data.isStunned && !data.isSilenced && !data.isHeroicRushTriggered && data.MPPercent >= 1f && data is PlayerUnitData)
            {
                data.isHeroicRushTriggered = true;
                state.onPlayerHeroicRushTriggered(unit);
            }
        }
    }
}

/// <summary>Treasure that fallen monsters drop, collected as the wave ends: gold for the quest's result.</summary>
public class TreasureBoxHandler : MonoBehaviour
{
    public const float DROP_CHANCE = 0.5f;
    public const int BOX_GOLD = 20;

    protected List<GameObject> m_boxList = new List<GameObject>();

    public int collectedGold { get; protected set; }

    public void onUnitKO(GameObject unit)
    {
        if (unit.GetComponent<BattleUnitData>().isMob && PriritraUtility.isChanceHit(DROP_CHANCE))
        {
            GameObject box = gameObject.AddChild("TreasureBox");
            box.transform.position = unit.transform.position;
            m_boxList.Add(box);
        }
    }

    public Task generateTreasureBoxCollectionTask()
    {
        return new Task(this, collectFlow(), false);
    }

    protected IEnumerator collectFlow()
    {
        foreach (GameObject box in m_boxList)
        {
            collectedGold += BOX_GOLD;
            Destroy(box);
            yield return null;
        }
        m_boxList.Clear();
    }
}

/// <summary>The wandering merchant standing by the first stage; he leaves once the quest goes on.</summary>
public class ShopPeddlerHandler : MonoBehaviour
{
    protected GameObject m_peddler;

    void Awake()
    {
        m_peddler = gameObject.AddChild("ShopPeddler");
        m_peddler.AddLabel("Label", "Peddler");
    }

    public void despawnShopPeddler()
    {
        if (m_peddler != null)
        {
            Destroy(m_peddler);
            m_peddler = null;
        }
    }
}

/// <summary>What the player's units did in the battle: the HP they started with, the damage they made and the HP they healed.</summary>
public class PlayerStatisticData : MonoBehaviour
{
    protected Dictionary<GameObject, int> m_startHP = new Dictionary<GameObject, int>();
    protected Dictionary<GameObject, int> m_damageMade = new Dictionary<GameObject, int>();
    protected Dictionary<GameObject, int> m_healMade = new Dictionary<GameObject, int>();

    public void init()
    {
        m_startHP.Clear();
        foreach (GameObject unit in GetComponent<BattleUnitHandler>().playerUnitsList)
        {
            m_startHP[unit] = unit.GetComponent<BattleUnitData>().currentHP;
        }
    }

    public void addDamageMade(GameObject unit, int damage)
    {
        int made;
        m_damageMade.TryGetValue(unit, out made);
        m_damageMade[unit] = made + damage;
    }

    public void addHealMade(GameObject unit, int heal)
    {
        int made;
        m_healMade.TryGetValue(unit, out made);
        m_healMade[unit] = made + heal;
    }

    public int totalDamage
    {
        get { return m_damageMade.Values.Sum(); }
    }

    public int totalHeal
    {
        get { return m_healMade.Values.Sum(); }
    }
}

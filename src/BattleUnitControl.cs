using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EvbeDor;
using UnityEngine;

/// <summary>
/// What a unit does in battle: its action in a turn (the passive skills its AI chose, else a normal attack), its
/// moves to the target and back, the hits it deals and takes, and the changes to its HP and MP. Unit tasks run on it.
/// </summary>
public class BattleUnitControl : MonoBehaviour
{
    public const float MOVE_TIME = 0.2f;
    /// <summary>MP gained, in percent of the maximum: for a hit dealt, a hit taken and a unit killed.</summary>
    public const int MP_PER_HIT = 10, MP_WHEN_HIT = 5, MP_ON_KO = 20;

    protected List<PassiveSkillTask> m_turnActions = new List<PassiveSkillTask>();
    protected bool m_isAway;
    protected bool m_paused;
    protected float m_speed = 1f;

    protected BattleUnitData unitData
    {
        get { return GetComponent<BattleUnitData>(); }
    }

    protected GameObject battleManager
    {
        get { return Service.Get<BattleService>().battleManager; }
    }

    protected BattleUnitHandler unitHandler
    {
        get { return battleManager.GetComponent<BattleUnitHandler>(); }
    }

    public bool isKO()
    {
        return unitData.isKOed;
    }

    /// <summary>The units of the other side; only those standing unless told otherwise.</summary>
    public List<GameObject> getAllOpponents(bool aliveOnly = true)
    {
        UNIT_SIDE side = unitData.unitSide == UNIT_SIDE.PLAYER ? UNIT_SIDE.OPPONENT : UNIT_SIDE.PLAYER;
        List<GameObject> opponents = unitHandler.getUnitList(side);
        if (aliveOnly)
        {
            opponents.RemoveAll(unit => unit.GetComponent<BattleUnitData>().isKOed);
        }
        return opponents;
    }

    /// <summary>Every unit of the unit's side, itself and the fallen included.</summary>
    public List<GameObject> getAllFriendUnits()
    {
        return unitHandler.getUnitList(unitData.unitSide);
    }

    /// <summary>Plans the unit's action for a turn: the passive skills whose AI conditions pass now.</summary>
    public void generateActionListForOneTurn(int turn)
    {
        m_turnActions.Clear();
        if (unitData.AIList == null)
        {
            return;
        }
        List<UnitAI> aiList = unitData.AIList.FindAll(ai => ai.isTurnAI && ai.isConditionPass(turn, null));
        if (aiList.Count > 0)
        {
            m_turnActions.Add(new PassiveSkillTask(battleManager, gameObject, aiList.Select(ai => ai.skill).ToList(), aiList));
        }
    }

    /// <summary>The skills of the AIs that answer an event, as one passive skill task; null when none does.</summary>
    public PassiveSkillTask generateInsertAction(int turn, AI_CONDITION_TYPE conditionType, Task koTask, GameObject target)
    {
        if (unitData.AIList == null)
        {
            return null;
        }
        List<UnitAI> aiList = unitData.AIList.FindAll(ai => ai.isEventAI(conditionType) && ai.isConditionPass(turn, target));
        if (aiList.Count == 0)
        {
            return null;
        }
        return new PassiveSkillTask(battleManager, gameObject, aiList.Select(ai => ai.skill).ToList(), aiList, koTask);
    }

    /// <summary>The skills the unit casts as a wave starts; null when none.</summary>
    public PassiveSkillTask generateWaveStartAction()
    {
        if (unitData.AIList == null || isKO())
        {
            return null;
        }
        List<UnitAI> aiList = unitData.AIList.FindAll(ai => ai.isTurnAI && ai.isConditionPass(0, null));
        return aiList.Count > 0 ? new PassiveSkillTask(battleManager, gameObject, aiList.Select(ai => ai.skill).ToList(), aiList) : null;
    }

    /// <summary>The unit's action in its place in the turn: nothing once it has fallen or while stunned.</summary>
    public Task getAction()
    {
        LinkListTask action = new LinkListTask(this);
        action.addTask(actionFlow(action));
        return action;
    }

    protected IEnumerator actionFlow(LinkListTask parent)
    {
        List<PassiveSkillTask> planned = new List<PassiveSkillTask>(m_turnActions);
        m_turnActions.Clear();
        if (isKO() || unitData.isStunned)
        {
            yield break;
        }
        if (planned.Count > 0 && !unitData.isSilenced)
        {
            planned.ForEach(parent.addTask);
        }
        else
        {
            parent.addTask(new NormalAttackTask(battleManager, gameObject));
        }
        yield return null;
    }

    /// <summary>Waits until the unit is back in its place; a fallen unit lies where it fell.</summary>
    public IEnumerator waitForMoveBackFinishFlow()
    {
        while (m_isAway && !isKO())
        {
            yield return null;
        }
    }

    public IEnumerator idleFlow()
    {
        if (!isKO())
        {
            GetComponent<AnimationPlayer>().play(UnitAnimName.IDLE, true);
        }
        yield return null;
    }

    /// <summary>Moves the unit in front of its targets.</summary>
    public Task generateMoveInTask(List<GameObject> targetList)
    {
        Vector3 target = PriritraUtility.calculateAOEActionPos(targetList);
        Vector3 side = unitData.unitSide == UNIT_SIDE.PLAYER ? new Vector3(-1.5f, 0, 0) : new Vector3(1.5f, 0, 0);
        return new Task(this, moveInFlow(target + side), false);
    }

    protected IEnumerator moveInFlow(Vector3 destination)
    {
        m_isAway = true;
        yield return moveFlow(destination);
    }

    public Task generateMoveBackTask()
    {
        return new Task(this, moveBackFlow(), false);
    }

    public IEnumerator moveBackFlow()
    {
        yield return moveFlow(battleManager.GetComponent<TerrainHandler>().getCurrentUnitStopPos(gameObject));
        m_isAway = false;
    }

    protected IEnumerator moveFlow(Vector3 destination)
    {
        Vector3 start = transform.position;
        for (float time = 0; time < MOVE_TIME; time += Time.deltaTime * m_speed)
        {
            while (m_paused)
            {
                yield return null;
            }
            transform.position = Vector3.Lerp(start, destination, time / MOVE_TIME);
            yield return null;
        }
        transform.position = destination;
    }

    /// <summary>One damage step of a passive skill: to the targets and strike; a KO task given runs after it.</summary>
    public IEnumerator oneAttackFlow(DamageProcess damageProcess, LinkListTask parent, Task koTask)
    {
        List<GameObject> targetList = damageProcess.getTargetList(gameObject);
        if (targetList != null && targetList.Count > 0)
        {
            if (unitData.attackType == Attack_Type.Caster)
            {
                parent.addTask(new DefaultRangeSkillTask(gameObject, damageProcess, false, false, PriritraConstant.CAMERA_ZOOM_IN_DISTANCE));
            }
            else
            {
                parent.addTask(generateMoveInTask(targetList));
                parent.addTask(new DefaultMeleeSkillTask(gameObject, damageProcess));
            }
        }
        parent.addTask(koTask);
        yield return null;
    }

    public Task generatePreDamageSkillTask(List<SkillProcess> processList)
    {
        return generateSkillTask(processList, SkillCastPoint.PRE_ATTACK);
    }

    public Task generatePostDamageSkillTask(List<SkillProcess> processList)
    {
        return generateSkillTask(processList, SkillCastPoint.POST_ATTACK);
    }

    protected Task generateSkillTask(List<SkillProcess> processList, SkillCastPoint castPoint)
    {
        ParallelTasks task = new ParallelTasks(this);
        foreach (SkillProcess process in processList)
        {
            if (process.data.type != PROC_TYPE.DAMAGE_FX && process.castPoint == castPoint)
            {
                task.addTask(process.generateTask(gameObject));
            }
        }
        return task.taskCnt > 0 ? task : null;
    }

    /// <summary>A hit of this unit (with the other attackers of a combo) on a victim, with its power as a multiple of the attack.</summary>
    public int dealDamage(GameObject victim, float power, bool canDodge, List<GameObject> attackerList = null)
    {
        DamageInfo info = new DamageInfo();
        info.m_attackerGroup = new UnitGroup { unitList = attackerList ?? new List<GameObject> { gameObject }, elementType = unitData.elementType, isEnergyFieldIgnored = unitData.isEnergyFieldIgnored };
        info.m_victimGroup = new UnitGroup { unitList = new List<GameObject> { victim }, elementType = victim.GetComponent<BattleUnitData>().elementType };
        info.m_data = new DamageData { m_elementType = unitData.elementType, m_power = power };
        return victim.GetComponent<BattleUnitControl>().takeHit(info, canDodge);
    }

    /// <summary>
    /// Takes a hit: it may be dodged; shields act on it before it lands; on landing the unit may fall; then reflect,
    /// leech and the attackers' on-strike statuses follow. The HP lost is returned.
    /// </summary>
    public int takeHit(DamageInfo info, bool canDodge)
    {
        BattleUnitData victim = unitData;
        List<GameObject> attackers = info.m_attackerGroup.unitList;
        BattleUnitData lead = attackers[0].GetComponent<BattleUnitData>();
        if (victim.isKOed)
        {
            return 0;
        }
        if (canDodge && !PriritraUtility.isChanceHit(lead.HitAccuracy.getValue(info) - victim.Dodge.getValue(info)))
        {
            victim.dodgedAnAttack = true;
            startVisual(new JumpingTextTask(gameObject, JumpingTextType.DODGE));
            onEvent(AI_CONDITION_TYPE.DODGED_AN_ATTACK, gameObject);
            return 0;
        }
        bool critical;
        int damage;
        BossFightUnitData bossFightData = victim as BossFightUnitData;
        if (bossFightData == null || !bossFightData.takePresetDamage(out damage, out critical))
        {
            info.m_damageSuffered = Service.Get<BattleStrategy>().calculateDamage(info, out critical);
            victim.triggerStatusOverTime(Trigger_Point.PRE_DAMAGE_SUFFERED, info);
            damage = Mathf.Min(Mathf.FloorToInt(info.m_damageSuffered), victim.currentHP);
        }
        info.m_damageSuffered = damage;
        info.m_damageMade = damage;
        victim.changeHP(-damage);
        if (critical)
        {
            startVisual(new JumpingTextTask(gameObject, JumpingTextType.CRITICAL));
        }
        if (damage > 0)
        {
            startVisual(new JumpingNumberTask(gameObject, JumpingNumType.DAMAGE, damage));
        }
        PlayerStatisticData statistics = battleManager.GetComponent<PlayerStatisticData>();
        foreach (GameObject attacker in attackers)
        {
            BattleUnitData attackerData = attacker.GetComponent<BattleUnitData>();
            attackerData.increaseMP(Mathf.FloorToInt(attackerData.MPDrain.getTriggeredValue()), MP_PER_HIT);
            attacker.GetComponent<BattleUnitControl>().updateUnitHpWithHeal(Mathf.FloorToInt(attackerData.HPDrain.getTriggeredValue()));
            if (statistics != null && attackerData.unitSide == UNIT_SIDE.PLAYER)
            {
                statistics.addDamageMade(attacker, damage / attackers.Count);
            }
        }
        if (victim.isKOed)
        {
            victim.myKillerList.AddRange(attackers);
            PlayerKOTask koTask = new PlayerKOTask(battleManager, gameObject);
            startVisual(koTask);
        }
        else
        {
            victim.increaseMP(Mathf.FloorToInt(victim.MPGainWhenHitted.getTriggeredValue()), MP_WHEN_HIT);
            updateUnitHpWithHeal(Mathf.FloorToInt(victim.HPGainWhenHitted.getTriggeredValue()));
        }
        victim.triggerStatusOverTime(Trigger_Point.POST_DAMAGE_SUFFERED, info);
        foreach (GameObject attacker in attackers)
        {
            attacker.GetComponent<BattleUnitData>().triggerStatusOverTime(Trigger_Point.POST_DO_DAMAGE, info);
        }
        return damage;
    }

    /// <summary>Lets the unit and its standing mates answer an event that befell one of them with their skills.</summary>
    protected void onEvent(AI_CONDITION_TYPE conditionType, GameObject target)
    {
        BattleControl battleControl = battleManager.GetComponent<BattleControl>();
        foreach (GameObject mate in getAllFriendUnits())
        {
            if (!mate.GetComponent<BattleUnitData>().isKOed)
            {
                battleControl.onPassiveSkillTriggered(mate.GetComponent<BattleUnitControl>().generateInsertAction(battleControl.turn, conditionType, null, target));
            }
        }
    }

    /// <summary>Starts a task that plays on its own, kept in the unit's pool until it ends.</summary>
    protected void startVisual(Task task)
    {
        task.Start();
        GetComponent<TaskPool>().addTask(task);
    }

    public void gainMpOnTargetKO()
    {
        unitData.increaseMP(0, MP_ON_KO);
    }

    /// <summary>Damage that leaves the unit at 1 HP at least: poison alone cannot kill.</summary>
    public void updateUnitHPWithNonFatalDamage(int damage)
    {
        if (!isKO())
        {
            unitData.changeHP(-Mathf.Min(damage, unitData.currentHP - 1));
        }
    }

    public void updateUnitHpWithHeal(int hpGain)
    {
        if (!isKO() && hpGain > 0)
        {
            unitData.changeHP(hpGain);
            PlayerStatisticData statistics = battleManager.GetComponent<PlayerStatisticData>();
            if (statistics != null && unitData.unitSide == UNIT_SIDE.PLAYER)
            {
                statistics.addHealMade(gameObject, hpGain);
            }
        }
    }

    public void updateUnitMp(int gain)
    {
        unitData.increaseMP(gain, 0);
    }

    public void updateUnitMpWithGain(int mpGain)
    {
        updateUnitMp(mpGain);
    }

    public void updateUnitMPWithMPBurn(int burn)
    {
        unitData.increaseMP(-burn, 0);
        startVisual(new JumpingNumberTask(gameObject, JumpingNumType.MP_BURN, burn));
    }

    public void pause()
    {
        m_paused = true;
    }

    public void unPause()
    {
        m_paused = false;
    }

    public void setSpeed(float targetSpeed)
    {
        m_speed = targetSpeed;
    }
}

/// <summary>A normal attack of one unit on one target; in the scripted boss fight its damage is the preset one and never missed.</summary>
public class OneAttack
{
    public GameObject attacker;
    public GameObject target;
    public ELEMENT_TYPE elementType;
    protected bool m_canDodge = true;

    public OneAttack(GameObject attacker, GameObject target, ELEMENT_TYPE elementType)
    {
        this.attacker = attacker;
        this.target = target;
        this.elementType = elementType;
    }

    public void calculateBossFightDamage(bool isCritical)
    {
        m_canDodge = false;
    }

    public void hit()
    {
        attacker.GetComponent<BattleUnitControl>().dealDamage(target, 1f, m_canDodge);
    }
}

/// <summary>
/// The hits of a combo's orb: three, five when the attackers' elements make one of the combos of combo_master_list.
/// Each hit's power is the combo table's percent for that hit, of the attackers' attack together.
/// </summary>
public class OneComboAttack
{
    public List<GameObject> attackerList;
    public List<GameObject> targetList;
    public int hitCount = 3;

    public OneComboAttack(List<GameObject> attackerList, List<GameObject> targetList)
    {
        this.attackerList = attackerList;
        this.targetList = targetList;
        if (attackerList.Count == 3 && GameUtility.GetComboForElements(elementOf(0), elementOf(1), elementOf(2)) != null)
        {
            hitCount = 5;
        }
    }

    protected ELEMENT_TYPE elementOf(int index)
    {
        return attackerList[index].GetComponent<BattleUnitData>().elementType;
    }

    public void hit(int hitNumber)
    {
        GameObject lead = attackerList[0];
        int level = lead.GetComponent<BattleUnitData>().unitData.playerUnit.GetCurrentLevel();
        int percent = targetList.Count == 1 ? GameUtility.CalculateSingleHitDamage(hitNumber, level) : GameUtility.CalculateMultiHitDamage(hitNumber, level);
        foreach (GameObject target in targetList)
        {
            lead.GetComponent<BattleUnitControl>().dealDamage(target, percent / 100f, false, attackerList);
        }
    }
}

/// <summary>An orb that charges, flies to its targets and strikes them: a combo's, or a caster's shot.</summary>
public class MagicOrb : MonoBehaviour
{
    public const float CHARGE_TIME = 0.3f, FLIGHT_TIME = 0.2f, HIT_INTERVAL = 0.1f;

    protected OneComboAttack m_comboAttack;
    protected GameObject m_attacker;

    public void initFactory(OneComboAttack attack)
    {
        m_comboAttack = attack;
    }

    public void initFactory(GameObject attacker)
    {
        m_attacker = attacker;
    }

    public float getAnimationOffset()
    {
        return CHARGE_TIME;
    }

    public Task generatePreMovementTask()
    {
        return new Task(this, waitFlow(CHARGE_TIME), false);
    }

    public Task generateComboPreMovementTask()
    {
        return generatePreMovementTask();
    }

    public Task generateMovementTask(List<GameObject> targetList)
    {
        return new Task(this, flyFlow(targetList), false);
    }

    public Task generateComboMovementTask()
    {
        return generateMovementTask(m_comboAttack.targetList);
    }

    public Task generateComboDamageTask(GalnovoAction onHit = null, GalnovoAction onFinish = null)
    {
        return new Task(this, comboDamageFlow(onHit, onFinish), false);
    }

    /// <summary>The boss's hits: at each, every target goes to its next preset share of HP.</summary>
    public Task generateBossDamageTask(Dictionary<GameObject, List<float>> targetHPPercentMap, int maxCount, GalnovoAction onHit = null, GalnovoAction onFinish = null)
    {
        return new Task(this, bossDamageFlow(targetHPPercentMap, maxCount, onHit, onFinish), false);
    }

    protected IEnumerator waitFlow(float duration)
    {
        for (float time = 0; time < duration; time += Time.deltaTime)
        {
            yield return null;
        }
    }

    protected IEnumerator flyFlow(List<GameObject> targetList)
    {
        Vector3 start = transform.position;
        Vector3 destination = PriritraUtility.calculateAOEActionPos(targetList);
        for (float time = 0; time < FLIGHT_TIME; time += Time.deltaTime)
        {
            transform.position = Vector3.Lerp(start, destination, time / FLIGHT_TIME);
            yield return null;
        }
        transform.position = destination;
    }

    protected IEnumerator comboDamageFlow(GalnovoAction onHit, GalnovoAction onFinish)
    {
        for (int hit = 1; hit <= m_comboAttack.hitCount; hit++)
        {
            m_comboAttack.hit(hit);
            if (onHit != null)
            {
                onHit(new object[] { hit });
            }
            yield return waitFlow(HIT_INTERVAL);
        }
        if (onFinish != null)
        {
            onFinish(new object[0]);
        }
    }

    protected IEnumerator bossDamageFlow(Dictionary<GameObject, List<float>> targetHPPercentMap, int maxCount, GalnovoAction onHit, GalnovoAction onFinish)
    {
        for (int hit = 0; hit < maxCount; hit++)
        {
            foreach (KeyValuePair<GameObject, List<float>> target in targetHPPercentMap)
            {
                if (hit < target.Value.Count)
                {
                    target.Key.GetComponent<BossFightUnitData>().setDamage(target.Value[hit], 0, 1f);
                    m_attacker.GetComponent<BattleUnitControl>().dealDamage(target.Key, 1f, false);
                }
            }
            if (onHit != null)
            {
                onHit(new object[] { hit });
            }
            yield return waitFlow(HIT_INTERVAL);
        }
        transform.position = m_attacker.transform.position;
        if (onFinish != null)
        {
            onFinish(new object[0]);
        }
    }
}

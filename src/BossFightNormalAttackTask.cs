/*
 * Runs one unit's normal attack against every key of the target map in turn, then queues a single
 * move back after all of them. Each target gets its own LinkListTask chain. The first step of that
 * chain, oneAttackFlow, appends the damage setup, the move-in and either a ranged or a melee
 * attack task to the same chain, so one target's steps finish before the next chain runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EvbeDor;

public class BossFightNormalAttackTask : NormalAttackTask
{
    /// <summary>
    /// The keys are the targets. Each value is the percent handed to setDamageFlow for that target.
    /// </summary>
    protected Dictionary<GameObject, float> m_targetHPPercentMap;

    protected BattleUnitControl m_attackerControl;

    protected BossFightUnitData m_attackerData;

    public BossFightNormalAttackTask(GameObject battleManager, GameObject actionUnit, Dictionary<GameObject, float> targetHPPercentMap) : base(battleManager, actionUnit)
    {
        this.m_targetHPPercentMap = targetHPPercentMap;
        this.m_attackerControl = this.m_unitObject.GetComponent<BattleUnitControl>();
        this.m_attackerData = this.m_unitObject.GetComponent<BossFightUnitData>();
    }

    /// <summary>
    /// Steps are added to the parent chain rather than to this task, so they run inside that
    /// target's own chain in the order added.
    /// </summary>
    protected IEnumerator oneAttackFlow(float percent, GameObject target, LinkListTask parent)
    {
        parent.addTask(this.m_attackerData.setDamageFlow(percent, target, 1f));
        List<GameObject> targetList = new List<GameObject>();
        targetList.Add(target);
        OneAttack oneAttack = new OneAttack(this.m_unitObject, target, ELEMENT_TYPE.NONE);
        // The boss-fight damage is computed on the OneAttack before it is handed to the range or
        // melee task that plays it.
        oneAttack.calculateBossFightDamage(false);
        parent.addTask(this.m_attackerControl.generateMoveInTask(targetList));
        // Caster units get a ranged attack task. Every other attack type gets a melee one.
        if (this.m_attackerData.attackType == Attack_Type.Caster)
        {
            parent.addTask(new NormalRangeTask(oneAttack));
        }
        else
        {
            parent.addTask(new NormalMeleeTask(oneAttack));
        }
        yield return null;
    }

    protected override IEnumerator onEnterFlow()
    {
        foreach (GameObject target in this.m_targetHPPercentMap.Keys)
        {
            LinkListTask oneAttackTask = new LinkListTask(this.m_monoClass);
            oneAttackTask.addTask(this.oneAttackFlow(this.m_targetHPPercentMap[target], target, oneAttackTask));
            this.addTask(oneAttackTask);
        }
        // Queued after every per-target chain, so the unit moves back once, after its last target.
        this.addTask(this.m_attackerControl.moveBackFlow());
        yield return null;
    }
}

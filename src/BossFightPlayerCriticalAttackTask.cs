/*
 * Plays one unit's critical hit on a single target. It waits for the attacker to finish moving
 * back, sets damage from the target HP percent with a 1.5f factor (the normal attack task uses
 * 1f), then runs a standard NormalAttackTask. The battle manager's BattleControl acts as the
 * runner for the queued steps.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EvbeDor;

public class BossFightPlayerCriticalAttackTask : LinkListTask
{
    protected GameObject m_battleManager;

    protected GameObject m_attacker;

    protected float m_targetHpPercent;

    protected GameObject m_target;

    public BossFightPlayerCriticalAttackTask(GameObject battleManager, GameObject attacker, GameObject target, float targetHpPercent) : base(battleManager.GetComponent<BattleControl>())
    {
        this.m_battleManager = battleManager;
        this.m_target = target;
        this.m_targetHpPercent = targetHpPercent;
        this.m_attacker = attacker;
        // The constructor queues the whole flow, so creating the task is enough to schedule it.
        this.addTask(this.onEnterFlow());
    }

    protected IEnumerator onEnterFlow()
    {
        this.addTask(this.m_attacker.GetComponent<BattleUnitControl>().waitForMoveBackFinishFlow());
        BossFightUnitData attackerData = this.m_attacker.GetComponent<BossFightUnitData>();
        this.addTask(attackerData.setDamageFlow(this.m_targetHpPercent, this.m_target, 1.5f));
        this.addTask(new NormalAttackTask(this.m_battleManager, this.m_attacker));
        yield return null;
    }
}

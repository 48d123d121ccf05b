/*
 * Parallel task run on the battle service that holds an attacker, its damage list and its target
 * list for subclasses.
 */
using System.Collections.Generic;
using UnityEngine;
using EvbeDor;

public class UnitAttackTask : ParallelTasks
{
    protected GameObject m_owner;
    protected List<GameObject> m_targetList;
    protected List<DamageData> m_damageList;

    protected bool m_reachesTarget;

    public UnitAttackTask(GameObject owner, List<DamageData> damageList, List<GameObject> targetList)
        : base(Service.Get<BattleService>())
    {
        m_owner = owner;
        m_damageList = damageList;
        m_targetList = targetList;
    }
}

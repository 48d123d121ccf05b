/*
 * Takes HP and MP from each target after the attack, as a flat amount plus a percent of that
 * target's maximum. The constructor parses five values. generateTask rolls the chance once for the
 * whole cast. On a hit it adds a task for each target and resource whose reduction is positive.
 * Each such task shows a jumping number while the reduction runs. HP goes through the non-fatal
 * damage call, and MP through increaseMP with a negative amount.
 */
using System.Collections.Generic;
using UnityEngine;

public class ReduceHpMpFxProcess : SkillProcess
{
    #region members
    [SerializeField]
    protected float m_hpPercent;

    [SerializeField]
    protected float m_mpPercent;

    [SerializeField]
    protected float m_hpAmount;

    [SerializeField]
    protected float m_mpAmount;

    [SerializeField]
    protected float m_chance;
    #endregion

    #region methods
    public ReduceHpMpFxProcess(ProcessData data, Skill_Type skillType, int skillLevel) :
        base(data, skillType, skillLevel)
    {
        // The only process here that casts after the attack.
        m_castPoint = SkillCastPoint.POST_ATTACK;

        if (m_processData == null || m_processData.varList == null || m_processData.varList.Count <= 0)
        {
            return;
        }
        parseData();
    }

    public override EvbeDor.Task generateTask(GameObject owner)
    {
        List<GameObject> targetList = getTargetList(owner);

        ParallelTasks tasks = new ParallelTasks(owner.GetComponent<BattleUnitControl>());
        // The empty flow means the group can be returned as it is on a miss or when there are no
        // targets.
        tasks.addTask(emptyFlow());

        // One roll decides for all targets: either every target is reduced or none is.
        if (!PriritraUtility.isChanceHit(m_chance))
        {
            return tasks;
        }

        foreach (GameObject unitObj in targetList)
        {
            BattleUnitData unitData = unitObj.GetComponent<BattleUnitData>();
            // Flat plus percent of max, floored. With flat 50, percent 0.1 and max HP 1234: 50 +
            // 123.4 = 173.4, which becomes 173.
            int hpReduce = Mathf.FloorToInt(m_hpAmount + m_hpPercent * unitData.MaxHP.getValue(null));
            int mpReduce = Mathf.FloorToInt(m_mpAmount + m_mpPercent * unitData.MaxMP.getValue(null));

            // Floored values of zero or less add no task, so no zero number is shown.
            if (hpReduce > 0)
            {
                tasks.addTask(hpReduceTask(unitObj, hpReduce));
            }
            if (mpReduce > 0)
            {
                tasks.addTask(mpReduceTask(unitObj, mpReduce));
            }
        }

        return tasks;
    }

    protected void parseData()
    {
        // Entries are read in this order: 0 is the HP percent, 1 the HP flat amount, 2 the MP
        // percent, 3 the MP flat amount and 4 the chance.
        string[] splitString = PriritraUtility.splitParam(m_processData.varList[0]);
        if (splitString != null && splitString.Length == 2)
        {
            m_hpPercent += (float.Parse(splitString[0]) / 100.0f + float.Parse(splitString[1]) * (float)m_skillLevel / 100.0f);
        }
        splitString = PriritraUtility.splitParam(m_processData.varList[1]);
        if (splitString != null && splitString.Length == 2)
        {
            m_hpAmount += (float.Parse(splitString[0]) + float.Parse(splitString[1]) * (float)m_skillLevel);
        }
        splitString = PriritraUtility.splitParam(m_processData.varList[2]);
        if (splitString != null && splitString.Length == 2)
        {
            m_mpPercent += (float.Parse(splitString[0]) / 100.0f + float.Parse(splitString[1]) * (float)m_skillLevel / 100.0f);
        }
        splitString = PriritraUtility.splitParam(m_processData.varList[3]);
        if (splitString != null && splitString.Length == 2)
        {
            m_mpAmount += (float.Parse(splitString[0]) + float.Parse(splitString[1]) * (float)m_skillLevel);
        }
        splitString = PriritraUtility.splitParam(m_processData.varList[4]);
        if (splitString != null && splitString.Length == 2)
        {
            m_chance += (float.Parse(splitString[0]) / 100.0f + float.Parse(splitString[1]) * (float)m_skillLevel / 100.0f);
        }
    }

    #region task creators
    protected EvbeDor.Task hpReduceTask(GameObject unit, int hpReduce)
    {
        // HP is shown as a damage number and passed with an MP reduction of 0.
        return reduceTask(unit, new JumpingNumberTask(unit, JumpingNumType.DAMAGE, hpReduce), hpReduce, 0);
    }
    protected EvbeDor.Task mpReduceTask(GameObject unit, int mpReduce)
    {
        // MP is shown as an MP-burn number and passed with an HP reduction of 0.
        return reduceTask(unit, new JumpingNumberTask(unit, JumpingNumType.MP_BURN, mpReduce), 0, mpReduce);
    }
    // The number shows while the HP (never below 1) or MP goes.
    protected EvbeDor.Task reduceTask(GameObject unit, EvbeDor.Task numberTask, int hpReduce, int mpReduce)
    {
        ParallelTasks task = new ParallelTasks(unit.GetComponent<BattleUnitControl>());
        task.addTask(numberTask);
        task.addTask(reduceFlow(unit, hpReduce, mpReduce));
        return task;
    }
    /// <summary>
    /// Both calls run every time. The resource not being reduced receives 0.
    /// </summary>
    protected System.Collections.IEnumerator reduceFlow(GameObject unit, int hpReduce, int mpReduce)
    {
        unit.GetComponent<BattleUnitControl>().updateUnitHPWithNonFatalDamage(hpReduce);
        unit.GetComponent<BattleUnitData>().increaseMP(-mpReduce, 0);
        yield return null;
    }
    #endregion
    #endregion
}

/*
 * Adds a leech-HP status to every target for a parsed number of turns. The constructor reads a
 * percent from varList[0] and a chance from varList[1], then gets the turn count from
 * parseTurnData. generateTask runs the leech flow beside an empty flow.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LeechHpFxProcess : SkillProcess
{
    #region members
    protected int m_turn;

    protected float m_hpPercent;

    protected float m_chance;
    #endregion

    #region methods
    public LeechHpFxProcess(ProcessData data, Skill_Type skillType, int skillLevel) :
        base(data, skillType, skillLevel)
    {
        m_castPoint = SkillCastPoint.PRE_ATTACK;
        // Without var data the percent and turn count stay 0, but generateTask still adds the
        // status.
        if (m_processData == null || m_processData.varList == null || m_processData.varList.Count <= 0)
        {
            return;
        }
        parseData();
    }

    #region internal funcs
    protected void parseData()
    {
        string[] splitString = PriritraUtility.splitParam(m_processData.varList[0]);
        if (splitString != null && splitString.Length == 2)
        {
            // The percent is a fraction: parts 5 and 1 at skill level 10 give 0.05 + 0.10 = 0.15.
            m_hpPercent += (float.Parse(splitString[0]) / 100.0f + float.Parse(splitString[1]) * (float)m_skillLevel / 100.0f);
        }
        splitString = PriritraUtility.splitParam(m_processData.varList[1]);
        if (splitString != null && splitString.Length == 2)
        {
            m_chance += (float.Parse(splitString[0]) / 100.0f + float.Parse(splitString[1]) * (float)m_skillLevel / 100.0f);
        }
        // parseTurnData is passed 2.
        m_turn = parseTurnData(m_skillLevel, 2);
    }

    protected IEnumerator applyLeechFlow(List<GameObject> targetList)
    {
        foreach (GameObject target in targetList)
        {
            // Each target gets its own effect object holding the percent and the turn count.
            target.GetComponent<BattleUnitData>().addStatusOverTime<LeechHPGroup>(new OverTimeEffectData(this, m_hpPercent, m_turn, true, false));
        }
        yield return null;
    }

    public override EvbeDor.Task generateTask(GameObject owner)
    {
        List<GameObject> targetList = getTargetList(owner);
        ParallelTasks tasks = new ParallelTasks(owner.GetComponent<BattleUnitControl>());
        tasks.addTask(emptyFlow());
        // The leech flow is always added, whether or not var data was parsed.
        tasks.addTask(applyLeechFlow(targetList));

        return tasks;
    }
    #endregion
    #endregion
}

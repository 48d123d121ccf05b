/*
 * Adds one leech-MP data object, built in the constructor, to every target. The object holds an MP
 * burn percent, a flat MP burn, an MP gain percent, a chance and a turn count, read from
 * varList[0] to varList[3] and parseTurnData. generateTask adds the leech flow only when that
 * object exists, which needs a non-empty var list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LeechMpFxProcess : SkillProcess
{
    #region members
    protected int m_turn;

    protected LeechMPData m_data;

    protected float m_chance;
    #endregion

    #region methods
    public LeechMpFxProcess(ProcessData data, Skill_Type skillType, int skillLevel) :
        base(data, skillType, skillLevel)
    {
        m_castPoint = SkillCastPoint.PRE_ATTACK;

        if (m_processData == null || m_processData.varList == null || m_processData.varList.Count <= 0)
        {
            return;
        }
        parseData();
    }

    #region internal funcs
    protected void parseData()
    {
        // Created before any parsing, so a field whose entry does not split into two parts keeps
        // the value LeechMPData starts with.
        m_data = new LeechMPData(this);

        string[] splitString = PriritraUtility.splitParam(m_processData.varList[0]);
        if (splitString != null && splitString.Length == 2)
        {
            // These fields are assigned, not added to. Parts 20 and 2 at level 5 give 0.20 + 0.10
            // = 0.30.
            m_data.mpBurnPercent = (float.Parse(splitString[0]) / 100.0f + float.Parse(splitString[1]) * (float)m_skillLevel / 100.0f);
        }
        splitString = PriritraUtility.splitParam(m_processData.varList[1]);
        if (splitString != null && splitString.Length == 2)
        {
            // A flat amount: parts 30 and 5 at level 4 give 30 + 20 = 50.
            m_data.mpBurn = (float.Parse(splitString[0]) + float.Parse(splitString[1]) * (float)m_skillLevel);
        }
        splitString = PriritraUtility.splitParam(m_processData.varList[2]);
        if (splitString != null && splitString.Length == 2)
        {
            m_data.mpGainPercent = (float.Parse(splitString[0]) / 100.0f + float.Parse(splitString[1]) * (float)m_skillLevel / 100.0f);
        }
		splitString = PriritraUtility.splitParam(m_processData.varList[3]);
		if (splitString != null && splitString.Length == 2)
		{
			m_data.chance = (float.Parse(splitString[0]) / 100.0f + float.Parse(splitString[1]) * (float)m_skillLevel / 100.0f);
		}

        // parseTurnData is passed 4, and varList[0] to varList[3] must already exist for the lines
        // above.
        m_turn = parseTurnData(m_skillLevel, 4);
        // Copied into the data, so the status uses the same turn count as m_turn.
        m_data.turn = m_turn;
    }

    protected IEnumerator applyLeechFlow(List<GameObject> targetList)
    {
        foreach (GameObject target in targetList)
        {
            // The same data object is passed to every target.
            target.GetComponent<BattleUnitData>().addStatusOverTime<LeechMPGroup>(m_data);
        }
        yield return null;
    }

    public override EvbeDor.Task generateTask(GameObject owner)
    {
        List<GameObject> targetList = getTargetList(owner);
        ParallelTasks tasks = new ParallelTasks(owner.GetComponent<BattleUnitControl>());
        tasks.addTask(emptyFlow());
        if (m_data != null)
        {
            tasks.addTask(applyLeechFlow(targetList));
        }

        return tasks;
    }
    #endregion
    #endregion
}

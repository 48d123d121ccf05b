using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// MP leech burns a percent and a flat amount of MP and gains back a percent, for m_turn turns.
/// </summary>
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
        // A single data object is built here, and every target receives this same instance.
        m_data = new LeechMPData(this);

        // Entries 0, 2 and 3 are percents, divided by 100; entry 1 is flat. These are plain
        // assignments, so a malformed entry leaves that field at its default.
        string[] splitedString = PriritraUtility.splitParam(m_processData.varList[0]);
        if (splitedString != null && splitedString.Length == 2)
        {
            m_data.mpBurnPercent = (float.Parse(splitedString[0]) / 100.0f + float.Parse(splitedString[1]) * (float)m_skillLevel / 100.0f);
        }
        splitedString = PriritraUtility.splitParam(m_processData.varList[1]);
        if (splitedString != null && splitedString.Length == 2)
        {
            m_data.mpBurn = (float.Parse(splitedString[0]) + float.Parse(splitedString[1]) * (float)m_skillLevel);
        }
        splitedString = PriritraUtility.splitParam(m_processData.varList[2]);
        if (splitedString != null && splitedString.Length == 2)
        {
            m_data.mpGainPercent = (float.Parse(splitedString[0]) / 100.0f + float.Parse(splitedString[1]) * (float)m_skillLevel / 100.0f);
        }
		splitedString = PriritraUtility.splitParam(m_processData.varList[3]);
		if (splitedString != null && splitedString.Length == 2)
		{
			m_data.chance = (float.Parse(splitedString[0]) / 100.0f + float.Parse(splitedString[1]) * (float)m_skillLevel / 100.0f);
		}

        // m_data carries the duration, so this copy must follow parseTurnData.
        m_turn = parseTurnData(m_skillLevel, 4);
        m_data.turn = m_turn;
    }

    protected IEnumerator applyLeechFlow(List<GameObject> targetList)
    {
        foreach (GameObject target in targetList)
        {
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

/*
 * Gives each target HP and MP gain-when-hit statuses, sharing one chance and one turn count parsed
 * in the constructor. generateTask adds these statuses while it builds the task. The returned
 * group holds only an empty flow, so the effect is in place before any task runs. A gain whose
 * parsed amount is zero or less is not added.
 */
using System.Collections.Generic;
using UnityEngine;

public class HpMpOnHitFxProcess : SkillProcess
{
    #region members
    protected int m_turn;

    protected float m_hpAmount;

    protected float m_mpAmount;

    protected float m_chance;
    #endregion

    #region methods
    public HpMpOnHitFxProcess(ProcessData data, Skill_Type skillType, int skillLevel) :
        base(data, skillType, skillLevel)
    {
        m_castPoint = SkillCastPoint.PRE_ATTACK;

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
        tasks.addTask(emptyFlow());
        foreach (GameObject target in targetList)
        {
            // Each target gets a separate effect object for the HP gain and for the MP gain.
            if (m_hpAmount > 0.0f)
            {
                target.GetComponent<BattleUnitData>().HPGainWhenHitted.addStatus(new OverTimeEffectData(this, m_hpAmount, m_turn, false, m_chance));
            }
            if (m_mpAmount > 0.0f)
            {
                target.GetComponent<BattleUnitData>().MPGainWhenHitted.addStatus(new OverTimeEffectData(this, m_mpAmount, m_turn, false, m_chance));
            }
        }
        
        return tasks;
    }

    public void parseData()
    {
        // varList[0] to varList[2] must exist, or indexing throws.
        string[] splitString = PriritraUtility.splitParam(m_processData.varList[0]);
        if (splitString != null && splitString.Length == 2)
        {
            // Flat amounts, not percentages: parts 8 and 4 at skill level 2 give 8 + 8 = 16.
            m_hpAmount += (float.Parse(splitString[0]) + float.Parse(splitString[1]) * (float)m_skillLevel);
        }
        splitString = PriritraUtility.splitParam(m_processData.varList[1]);
        if (splitString != null && splitString.Length == 2)
        {
            m_mpAmount += (float.Parse(splitString[0]) + float.Parse(splitString[1]) * (float)m_skillLevel);
        }
        splitString = PriritraUtility.splitParam(m_processData.varList[2]);
        if (splitString != null && splitString.Length == 2)
        {
            // The chance is a percentage. Parts 50 and 0 give 0.50 at any level.
            m_chance += (float.Parse(splitString[0]) / 100.0f + float.Parse(splitString[1]) * (float)m_skillLevel / 100.0f);
        }
        // parseTurnData with 3 sets how long both gains last.
        m_turn = parseTurnData(m_skillLevel, 3);
    }

    #endregion
}

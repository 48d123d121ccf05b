/*
 * Gives each target an ignore-defense status, with a chance parsed from varList[0] and a turn
 * count from parseTurnData. The constructor parses once. generateTask wraps a single flow in a
 * task, and that flow adds a new effect object to each target.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class IgnoreDefFxProcess : SkillProcess
{
    #region members
    protected float m_chance;

    protected int m_turn;
    #endregion

    #region methods
    public IgnoreDefFxProcess(ProcessData data, Skill_Type skillType, int skillLevel) :
        base(data, skillType, skillLevel)
    {
        m_castPoint = SkillCastPoint.PRE_ATTACK;

        // Without var data both m_turn and m_chance stay 0.
        if (m_processData == null || m_processData.varList == null || m_processData.varList.Count <= 0)
        {
            return;
        }
        parseData();
    }

    public override EvbeDor.Task generateTask(GameObject owner)
    {
        List<GameObject> targetList = getTargetList(owner);

        return new EvbeDor.Task(owner.GetComponent<BattleUnitControl>(), applyIgnoreDefFlow(targetList), false);
    }

    protected IEnumerator applyIgnoreDefFlow(List<GameObject> targetList)
    {
        foreach (GameObject target in targetList)
        {
            // The effect value is fixed at 1.0. Only the chance and the turn count change with
            // skill level.
            target.GetComponent<BattleUnitData>().addStatusOverTime<IgnoreDefGroup>(new OverTimeEffectData(this, 1.0f, m_turn, true, m_chance));
        }
        yield return null;
    }

    protected void parseData()
    {
        // The turn count is read before the chance. Here parseTurnData is passed 1.
        m_turn = parseTurnData(m_skillLevel, 1);
        string[] splitString = PriritraUtility.splitParam(m_processData.varList[0]);
        if (splitString != null && splitString.Length == 2)
        {
            // Parts 15 and 3 at skill level 5 give 0.15 + 0.15 = 0.30.
            m_chance += (float.Parse(splitString[0]) / 100.0f + float.Parse(splitString[1]) * (float)m_skillLevel / 100.0f);
        }
    }
    #endregion
}

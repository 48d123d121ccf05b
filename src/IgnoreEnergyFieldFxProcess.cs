/*
 * Gives each target an ignore-energy-field status for the whole battle, with a chance parsed from
 * varList[0] in the constructor. generateTask wraps a single flow in a task. That flow adds a new
 * effect object with fixed value 1.0 to every target.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

public class IgnoreEnergyFieldFxProcess : SkillProcess
{
    #region members
    protected float m_chance;
    #endregion

    #region methods
    public IgnoreEnergyFieldFxProcess(ProcessData data, Skill_Type skillType, int skillLevel) :
        base(data, skillType, skillLevel)
    {
        m_castPoint = SkillCastPoint.PRE_ATTACK;

        // Without var data m_chance stays 0, but generateTask still adds the status with that
        // chance.
        if (m_processData == null || m_processData.varList == null || m_processData.varList.Count <= 0)
        {
            return;
        }
        parseData();
    }

    public override EvbeDor.Task generateTask(GameObject owner)
    {
        List<GameObject> targetList = getTargetList(owner);

        return new EvbeDor.Task(owner.GetComponent<BattleUnitControl>(), applyIgnoreEnergyFieldFlow(targetList), false);
    }

    protected IEnumerator applyIgnoreEnergyFieldFlow(List<GameObject> targetList)
    {
        foreach (GameObject target in targetList)
        {
            // The duration is the whole battle, not a parsed turn count.
            target.GetComponent<BattleUnitData>().addStatusOverTime<IgnoreEnergyFieldGroup>(new OverTimeEffectData(this, 1.0f, OverTimeEffectData.WHOLE_BATTLE, true, m_chance));
        }
        yield return null;
    }

    protected void parseData()
    {
        string[] splitString = PriritraUtility.splitParam(m_processData.varList[0]);
        if (splitString != null && splitString.Length == 2)
        {
            // The chance is a percentage. Parts 25 and 5 at skill level 3 give 0.25 + 0.15 = 0.40.
            m_chance += (float.Parse(splitString[0]) / 100.0f + float.Parse(splitString[1]) * (float)m_skillLevel / 100.0f);
        }
    }
    #endregion
}

/*
 * Gives each target a damage reduction, a damage reflection and any parsed debuffs, all lasting
 * the whole battle and cast before the attack. The constructor parses varList once into effect
 * objects held in fields. generateTask later starts one parallel flow for each effect that was
 * parsed, next to an empty flow. The same reduction and reflect objects are passed to every
 * target.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EnergyFieldFxProcess : StatusFxProcess
{
    #region members
    /// <summary>
    /// Built only when varList[0] splits into exactly two parts. Otherwise it stays null and
    /// generateTask skips its flow.
    /// </summary>
    protected DmgReductionData m_dmgReductionData;

    /// <summary>
    /// Built only when varList[1] splits into exactly two parts. Otherwise it stays null and
    /// generateTask skips its flow.
    /// </summary>
    protected OverTimeEffectData m_reflectData;

    protected ELEMENT_TYPE m_elementType;
    #endregion

    #region methods
    public EnergyFieldFxProcess(ProcessData data, Skill_Type skillType, int skillLevel) :
        base(data, skillType, skillLevel)
    {
        m_castPoint = SkillCastPoint.PRE_ATTACK;

        // Without var data nothing is parsed and both effect fields stay null, but the cast point
        // is still set.
        if (m_processData == null || m_processData.varList == null || m_processData.varList.Count <= 0)
        {
            return;
        }
        // Set before parseData because this turn count is copied into the reduction data, the
        // reflect data and the debuffs there.
        m_turn = OverTimeEffectData.WHOLE_BATTLE;
        parseData();
    }

    public override EvbeDor.Task generateTask(GameObject owner)
    {
        List<GameObject> targetList = getTargetList(owner);

        ParallelTasks tasks = new ParallelTasks(owner.GetComponent<BattleUnitControl>());
        // Because of the empty flow, the returned group always holds at least one task, even when
        // no effect was parsed.
        tasks.addTask(emptyFlow());
        if (m_dmgReductionData != null)
        {
            tasks.addTask(applyDmgReductionFlow(targetList));
        }
        if (m_reflectData != null)
        {
            tasks.addTask(applyReflectFlow(targetList));
        }
        if (m_debuffList != null && m_debuffList.Count > 0)
        {
            tasks.addTask(passiveBuffFlow(targetList));
        }
        return tasks;
    }

    protected override void parseData()
    {
        string[] splitString = PriritraUtility.splitParam(m_processData.varList[0]);
        if (splitString != null && splitString.Length == 2)
        {
            m_dmgReductionData = new DmgReductionData(this);
            // Both parts are percentages. Parts 20 and 5 at skill level 3 add 0.20 + 0.15 = 0.35
            // to the value the data object starts with.
            m_dmgReductionData.effectValue += (float.Parse(splitString[0]) / 100.0f + float.Parse(splitString[1]) * (float)m_skillLevel / 100.0f);
        }

        // varList[2] is an integer cast straight to ELEMENT_TYPE. A missing or non-numeric entry
        // throws here.
        m_elementType = (ELEMENT_TYPE)int.Parse(m_processData.varList[2]);

        if (m_dmgReductionData != null)
        {
            m_dmgReductionData.allyElementType = m_elementType;
            m_dmgReductionData.allyElementType = ELEMENT_TYPE.ALL_ELEMENT;
            m_dmgReductionData.opponentElementType = ELEMENT_TYPE.ALL_ELEMENT;
            // The reduction lasts for m_turn, which the constructor set to the whole battle.
            m_dmgReductionData.turn = m_turn;
        }
        splitString = PriritraUtility.splitParam(m_processData.varList[1]);
        if (splitString != null && splitString.Length == 2)
        {
            // Uses the same percent formula as the reduction. Parts 10 and 2 at level 5 give 0.10
            // + 0.10 = 0.20.
            float value = (float.Parse(splitString[0]) / 100.0f + float.Parse(splitString[1]) * (float)m_skillLevel / 100.0f);
            // The last argument is fixed at 1.0. Other processes here put their parsed m_chance in
            // that slot.
            m_reflectData = new OverTimeEffectData(this, value, m_turn, true, 1.0f);
        }

        // parseDeBuff is given index 3, the skill level and the whole-battle turn count.
        m_debuffList = parseDeBuff(3, m_skillLevel, m_turn, 3);
    }

    /// <summary>
    /// All targets get the reflect status in one step, then the flow yields once and ends.
    /// </summary>
    protected IEnumerator applyReflectFlow(List<GameObject> targetList)
    {
        foreach (GameObject target in targetList)
        {
            target.GetComponent<BattleUnitData>().addStatusOverTime<DmgReflectGroup>(m_reflectData);
        }
        yield return null;
    }

    protected IEnumerator applyDmgReductionFlow(List<GameObject> targetList)
    {
        foreach (GameObject target in targetList)
        {
            target.GetComponent<BattleUnitData>().addStatusOverTime<DmgReductionGroup>(m_dmgReductionData);
        }
        yield return null;
    }
    #endregion
}

/*
 * Builds a skill step that raises each target's element-weakness bonus for the whole battle. The
 * amount is parsed once, from the first process variable, when the step is constructed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EvbeDor;

public class ElementWeaknessBonusFxProcess : SkillProcess
{
    public ElementWeaknessBonusFxProcess(ProcessData data, Skill_Type skillType, int skillLevel) : base(data, skillType, skillLevel)
    {
        this.parseData();
    }

    public override Task generateTask(GameObject owner)
    {
        List<GameObject> targetList = this.getTargetList(owner);
        return new Task(owner.GetComponent<BattleUnitControl>(), this.applyFlow(targetList), false);
    }

    protected void parseData()
    {
        string[] sep = PriritraUtility.splitParam(m_processData.varList[0]);
        if (sep != null && sep.Length == 2)
        {
            // Parts 10 and 2 at level 5 give 0.1 + 0.1 = 0.2; an entry that doesn't split into two
            // parts leaves m_value at 0.
            this.m_value += float.Parse(sep[0]) / 100f + float.Parse(sep[1]) * m_skillLevel / 100f;
        }
    }

    protected IEnumerator applyFlow(List<GameObject> targetList)
    {
        foreach (GameObject target in targetList)
        {
            BattleUnitData targetData = target.GetComponent<BattleUnitData>();
            // Each target gets its own OverTimeEffectData carrying m_value for WHOLE_BATTLE.
            targetData.ElementWeaknessBonus.addStatus(new OverTimeEffectData(this, m_value, OverTimeEffectData.WHOLE_BATTLE, false, false));
        }
        yield return null;
    }

    [SerializeField]
    protected float m_value = 0f;
}

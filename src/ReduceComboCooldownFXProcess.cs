/*
 * Lowers combo cooldown for each target for the whole battle, by a value parsed from varList[0].
 * The constructor calls parseData directly and keeps the cast point set by the base class.
 * generateTask wraps one flow that adds a new effect to each target.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ReduceComboCooldownFXProcess : SkillProcess
{
    #region members
    [SerializeField]
    protected float m_value;
    #endregion

    #region methods
    public ReduceComboCooldownFXProcess(ProcessData data, Skill_Type skillType, int skillLevel) :
        base(data, skillType, skillLevel)
    {
        parseData();
    }

    public override EvbeDor.Task generateTask(GameObject owner)
    {
        List<GameObject> targetList = getTargetList(owner);

        return new EvbeDor.Task(owner.GetComponent<BattleUnitControl>(), applyFlow(targetList), false);
    }

    protected void parseData()
    {
        string[] splitString = PriritraUtility.splitParam(m_processData.varList[0]);
        if (splitString != null && splitString.Length == 2)
        {
            // Parts 10 and 2 at skill level 5 give 0.10 + 0.10 = 0.20.
            m_value += (float.Parse(splitString[0]) / 100.0f + float.Parse(splitString[1]) * (float)m_skillLevel / 100.0f);
        }
    }

    protected IEnumerator applyFlow(List<GameObject> targetList)
    {
        foreach (GameObject target in targetList)
        {
            BattleUnitData targetData = target.GetComponent<BattleUnitData>();

            // Each target gets its own effect object, added to the stat's status list with
            // whole-battle duration.
            targetData.ComboCoolDownReduction.addStatus(new OverTimeEffectData(this, m_value, OverTimeEffectData.WHOLE_BATTLE, false, false));
        }
        yield return null;
    }
    #endregion
}

/*
 * Builds a skill step that, before an attack, gives each target a damage-reduction status. The
 * constructor parses the process variables once into m_data. generateTask then runs an empty flow
 * in parallel with the flow that applies the status.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EvbeDor;

public class DmgReductionProcess : SkillProcess
{
    public DmgReductionProcess(ProcessData data, Skill_Type skillType, int skillLevel) : base(data, skillType, skillLevel)
    {
        m_castPoint = SkillCastPoint.PRE_ATTACK;
        // With no variables, parsing is skipped and m_data stays null, so generateTask adds only
        // the empty flow.
        if (m_processData == null || m_processData.varList == null || m_processData.varList.Count <= 0)
        {
            return;
        }
        this.parseData();
    }

    public override Task generateTask(GameObject owner)
    {
        List<GameObject> targetList = this.getTargetList(owner);
        ParallelTasks pTask = new ParallelTasks(owner.GetComponent<BattleUnitControl>());
        pTask.addTask(emptyFlow());
        if (m_data != null)
        {
            pTask.addTask(applyDmgReduction(targetList));
        }
        return pTask;
    }

    protected IEnumerator applyDmgReduction(List<GameObject> targetList)
    {
        foreach(GameObject target in targetList)
        {
            // Every target receives the same m_data instance, registered under the
            // DmgReductionGroup status type.
            target.GetComponent<BattleUnitData>().addStatusOverTime<DmgReductionGroup>(m_data);
        }
        yield return null;
    }

    protected virtual void parseData()
    {
        m_data = new DmgReductionData(this);
        string[] sep = PriritraUtility.splitParam(m_processData.varList[0]);
        if (sep != null && sep.Length == 2)
        {
            // Base percent plus per-level percent, each divided by 100: parts 20 and 5 at level 3
            // give 0.2 + 0.15 = 0.35, added to the initial effectValue.
            m_data.effectValue += float.Parse(sep[0]) / 100f + float.Parse(sep[1]) * m_skillLevel / 100f;
        }

        // Entries 1 and 2 hold the opponent and ally element types, entry 3 holds the chance, and
        // index 4 is handed to parseTurnData.
        m_data.opponentElementType = PriritraUtility.parseElementType(m_processData.varList[1]);
        m_data.allyElementType = PriritraUtility.parseElementType(m_processData.varList[2]);
        sep = PriritraUtility.splitParam(m_processData.varList[3]);

        if (sep != null && sep.Length == 2)
        {
            // Chance uses the same base-plus-per-level formula, read from the fourth var; without it
            // the entry always applies.
            m_data.chance = float.Parse(sep[0]) / 100f + float.Parse(sep[1]) * m_skillLevel / 100f;
        }
        m_data.turn = this.parseTurnData(m_skillLevel, 4);
    }

    [SerializeField]
    protected DmgReductionData m_data = null;

}

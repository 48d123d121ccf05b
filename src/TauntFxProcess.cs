/*
 * Before an attack, this skill process taunts each target for a parsed number of turns and applies
 * buffs that last the same number of turns. parseData reads the turn count first because
 * parseBuffData takes it as an argument. generateTask runs the buff flow and the taunt flow in
 * parallel over one target list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EvbeDor;

public class TauntFxProcess : SkillProcess
{
    [SerializeField] protected int m_turn;

    [SerializeField] private Dictionary<string, List<OverTimeEffectData>> m_buffMap; 

    public TauntFxProcess(ProcessData data, Skill_Type skillType, int skillLevel)
        : base(data, skillType, skillLevel)
    {
        m_castPoint = SkillCastPoint.PRE_ATTACK;

        if (m_processData == null
            || m_processData.varList == null
            || m_processData.varList.Count <= 0)
        {
            return;
        }

        parseData();
    }
    
    protected void parseData()
    {
        m_buffMap = new Dictionary<string, List< OverTimeEffectData >>();

        m_turn = parseTurnData(m_skillLevel, 8);

        // A negative turn count leaves the buff map empty, so the buff flow applies nothing, while
        // the taunt flow still uses that value.
        if (m_turn < 0)
        {
            return;
        }

        m_buffMap = parseBuffData(4, m_skillLevel, m_turn, true, false);
    }

    public override Task generateTask(UnityEngine.GameObject owner)
    {
        List<UnityEngine.GameObject> targetList = getTargetList(owner);

        ParallelTasks parallelTasks = new ParallelTasks(owner.GetComponent<BattleUnitControl>());

        parallelTasks.addTask(applyBuffFlow(m_buffMap, targetList));
        parallelTasks.addTask(applyTauntFlow(targetList));

        return parallelTasks;
    }

    protected IEnumerator applyTauntFlow(List<UnityEngine.GameObject> targetList)
    {
        foreach (UnityEngine.GameObject target in targetList)
        {
            BattleUnitData targetData = target.GetComponent<BattleUnitData>();
            
            bool wasEmpty = targetData.getStatusOverTimeGroup<TauntGroup>().isEmpty;
            targetData.addStatusOverTime<TauntGroup>(new OverTimeEffectData(this, m_turn));
            bool isEmpty = targetData.getStatusOverTimeGroup<TauntGroup>().isEmpty;
            
            // The loop effect is added only when this call takes the taunt group from empty to
            // non-empty, so refreshing an existing taunt adds no second visual.
            if (wasEmpty && !isEmpty)
            {
                target.GetComponent<LoopStatusEffectPool>().addLoopSkillEffect(target, "FXw_TauntFx", Unit_Relate_Pos_Type.HEAD, false);
            }
        }
        yield return null;
    }
}

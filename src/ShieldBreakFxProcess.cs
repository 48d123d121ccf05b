/*
 * Before an attack, this skill process may strip one shield from each target. The constructor
 * reads a hit chance from the first var entry. generateTask rolls that chance per target and
 * removes a shield on the spot, then returns a parallel task that holds only an empty flow.
 */
using System.Collections.Generic;
using EvbeDor;

public class ShieldBreakFxProcess : SkillProcess
{
    [UnityEngine.SerializeField] protected float m_chance; 

    public ShieldBreakFxProcess(ProcessData data, Skill_Type skillType, int skillLevel)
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
    
    public override Task generateTask(UnityEngine.GameObject owner)
    {
        List<UnityEngine.GameObject> targetList = getTargetList(owner);

        ParallelTasks parallelTasks = new ParallelTasks(owner.GetComponent<BattleUnitControl>());

        parallelTasks.addTask(emptyFlow());

        foreach (UnityEngine.GameObject target in targetList)
        {
            if (PriritraUtility.isChanceHit(m_chance))
            {
                BattleUnitData targetData = target.GetComponent<BattleUnitData>();
                targetData.getStatusOverTimeGroup<ShieldGroup>().removeAShield();
            }
        }
        return parallelTasks;
    }

    protected void parseData()
    {
        string[] datas = PriritraUtility.splitParam(m_processData.varList[0]);

        if (datas != null && datas.Length == 2)
        {
            // The chance is base/100 plus per-level × skill level/100. For example, fields 10 and
            // 5 at level 3 give 0.10 + 0.15 = 0.25. It stays unchanged unless the entry splits
            // into exactly two fields.
            m_chance += (float.Parse(datas[0]) / 100.0f + float.Parse(datas[1]) * m_skillLevel / 100.0f); 
        }
    }
}

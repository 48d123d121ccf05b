using System.Collections;
using System.Collections.Generic;
using EvbeDor;
using UnityEngine;

/// <summary>
/// One step of a skill, built from its ProcessData: what it does to the targets that its TargetType picks, and when
/// it runs around the damage. A process of a type without its own class does nothing.
/// </summary>
public class SkillProcess
{
    protected ProcessData m_processData;
    protected Skill_Type m_skillType;
    protected int m_skillLevel;
    protected SkillCastPoint m_castPoint = SkillCastPoint.NONE;

    public SkillProcess()
    {
    }

    public SkillProcess(ProcessData data, Skill_Type skillType, int skillLevel)
    {
        m_processData = data;
        m_skillType = skillType;
        m_skillLevel = skillLevel;
    }

    public ProcessData data
    {
        get { return m_processData; }
    }

    public SkillCastPoint castPoint
    {
        get { return m_castPoint; }
    }

    public virtual Task generateTask(GameObject owner)
    {
        return new Task(owner.GetComponent<BattleUnitControl>(), emptyFlow(), false);
    }

    public virtual List<GameObject> getTargetList(GameObject owner)
    {
        return Service.Get<BattleService>().battleManager.GetComponent<BattleUnitHandler>().getTarget(owner, m_processData.TargetType);
    }

    protected IEnumerator emptyFlow()
    {
        yield return null;
    }

    /// <summary>The turns of varList[index], "base;perLevel" at the level; negative when the entry is missing or unreadable.</summary>
    protected int parseTurnData(int level, int index)
    {
        if (m_processData.varList == null || index >= m_processData.varList.Count)
        {
            return -1;
        }
        string[] args = PriritraUtility.splitParam(m_processData.varList[index]);
        float turn, perLevel = 0;
        if (args == null || !float.TryParse(args[0], out turn) || (args.Length > 1 && !float.TryParse(args[1], out perLevel)))
        {
            return -1;
        }
        return Mathf.FloorToInt(turn + perLevel * level);
    }

    /// <summary>
    /// Reads pairs of a stat name and "value;perLevel" from the start of varList; percent values are whole percents.
    /// </summary>
    protected Dictionary<string, List<OverTimeEffectData>> parseBuffData(int pairCount, int level, int turn, bool isPercent, bool isStack = false)
    {
        Dictionary<string, List<OverTimeEffectData>> buffMap = new Dictionary<string, List<OverTimeEffectData>>();
        for (int i = 0; i < pairCount && 2 * i + 1 < m_processData.varList.Count; i++)
        {
            string name = m_processData.varList[2 * i];
            string[] args = PriritraUtility.splitParam(m_processData.varList[2 * i + 1]);
            if (string.IsNullOrEmpty(name) || args == null || args.Length != 2)
            {
                continue;
            }
            float value = (float.Parse(args[0]) + float.Parse(args[1]) * level) / (isPercent ? 100f : 1f);
            if (!buffMap.ContainsKey(name))
            {
                buffMap.Add(name, new List<OverTimeEffectData>());
            }
            buffMap[name].Add(new OverTimeEffectData(this, value, turn, isPercent, isStack));
        }
        return buffMap;
    }

    /// <summary>Adds each stat's entries to every target; a null map gives nothing.</summary>
    protected IEnumerator applyBuffFlow(Dictionary<string, List<OverTimeEffectData>> buffMap, List<GameObject> targetList)
    {
        if (buffMap != null && targetList != null)
        {
            foreach (GameObject target in targetList)
            {
                BattleUnitData targetData = target.GetComponent<BattleUnitData>();
                foreach (KeyValuePair<string, List<OverTimeEffectData>> buff in buffMap)
                {
                    BattleAttribute attribute = targetData.getAttribute(buff.Key);
                    if (attribute != null)
                    {
                        attribute.addStatusList(buff.Value);
                    }
                }
                target.GetComponent<BattleUnitView>().updateIconsAvatarStatus();
            }
        }
        yield return null;
    }
}

/// <summary>A skill step as the data gives it. TargetType is a mask of BattleUnitHandler's target bits.</summary>
public class ProcessData
{
    public PROC_TYPE type;
    public int TargetType;
    public List<string> varList = new List<string>();

    /// <summary>True when the step aims at the caster's side only.</summary>
    public bool isTargetingAlly
    {
        get { return (TargetType & BattleUnitHandler.ALLY_TARGETS) != 0 && (TargetType & BattleUnitHandler.ENEMY_TARGETS) == 0; }
    }
}

/// <summary>
/// The hits of a skill: varList[0] is the number of hits, varList[1] the power in percent of the attack, "base;perLevel".
/// </summary>
public class DamageProcess : SkillProcess
{
    protected int m_hitCount = 1;
    protected float m_power = 1f;

    public DamageProcess(ProcessData data, Skill_Type skillType, int skillLevel) : base(data, skillType, skillLevel)
    {
        if (m_processData == null || m_processData.varList == null || m_processData.varList.Count < 2)
        {
            return;
        }
        int.TryParse(m_processData.varList[0], out m_hitCount);
        string[] power = PriritraUtility.splitParam(m_processData.varList[1]);
        if (power != null && power.Length == 2)
        {
            m_power = (float.Parse(power[0]) + float.Parse(power[1]) * skillLevel) / 100f;
        }
    }

    public bool isMultiTarget
    {
        get { return (m_processData.TargetType & BattleUnitHandler.ALL_ENEMIES) != 0; }
    }

    public override Task generateTask(GameObject owner)
    {
        return new Task(owner.GetComponent<BattleUnitControl>(), hitFlow(owner), false);
    }

    protected IEnumerator hitFlow(GameObject owner)
    {
        List<GameObject> targetList = getTargetList(owner);
        for (int hit = 0; hit < Mathf.Max(1, m_hitCount); hit++)
        {
            foreach (GameObject target in targetList)
            {
                owner.GetComponent<BattleUnitControl>().dealDamage(target, m_power, true);
            }
            yield return new WaitForSeconds(0.1f);
        }
    }
}

/// <summary>A skill at a level, from its row in unit_skill_data.</summary>
public class SkillData
{
    public int id;
    public int level;
    public UnitBaseAttribute baseMP;
    public SkillBaseData baseData;

    public SkillData(uint skillId, int skillLevel)
    {
        MUnitSkillData meta = (MUnitSkillData)GameUtility.GetMetaManager().GetMetaObject(skillId, "unit_skill_data");
        id = (int)skillId;
        level = skillLevel;
        baseMP = new UnitBaseAttribute(meta.MP);
        baseData = meta.baseData;
    }
}

public class SkillBaseData
{
    public List<ProcessData> processDataList = new List<ProcessData>();
}

/// <summary>A value given as "base;perLevel".</summary>
public class UnitBaseAttribute
{
    public float baseValue;
    public float perLevel;

    public UnitBaseAttribute(string data)
    {
        string[] args = PriritraUtility.splitParam(data);
        if (args != null && args.Length == 2)
        {
            baseValue = float.Parse(args[0]);
            perLevel = float.Parse(args[1]);
        }
    }

    public float getValue(int level)
    {
        return baseValue + perLevel * level;
    }
}

/// <summary>A unit's skill as the skill screens show it.</summary>
public class UnitSkillObject
{
    public uint m_skillId;
    public int m_skillLevel;

    public UnitSkillObject(uint skillId, int skillLevel)
    {
        m_skillId = skillId;
        m_skillLevel = skillLevel;
    }
}

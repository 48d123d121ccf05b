using System.Collections;
using System.Collections.Generic;
using EvbeDor;
using UnityEngine;

/// <summary>
/// One effect of a skill that lasts some turns: a value (flat or a fraction of the stat), a range for the over-time
/// heals, the chance that it applies and whether repeated casts stack. Units keep clones of the skills' entries.
/// </summary>
public class OverTimeEffectData
{
    /// <summary>Turns from this many on last the whole battle.</summary>
    public const int WHOLE_BATTLE = 99;

    protected SkillProcess m_parentProcess;
    protected float m_applyChance = 1f;
    protected int m_turn;
    protected float m_value;
    protected float m_min;
    protected float m_max;
    protected bool m_isPercent;
    protected int m_initTurn;
    protected bool m_isStack;

    public OverTimeEffectData(SkillProcess parent)
    {
        m_parentProcess = parent;
    }

    public OverTimeEffectData(SkillProcess parent, int turn) : this(parent)
    {
        this.turn = turn;
    }

    public OverTimeEffectData(SkillProcess parent, float value, int turn, bool isPercent) : this(parent, turn)
    {
        m_value = value;
        m_isPercent = isPercent;
    }

    public OverTimeEffectData(SkillProcess parent, float value, int turn, bool isPercent, float applyChance) : this(parent, value, turn, isPercent)
    {
        m_applyChance = applyChance;
    }

    public OverTimeEffectData(SkillProcess parent, float value, int turn, bool isPercent, bool isStack) : this(parent, value, turn, isPercent)
    {
        m_isStack = isStack;
    }

    public OverTimeEffectData(SkillProcess parent, float min, float max, int turn) : this(parent, turn)
    {
        m_min = min;
        m_max = max;
    }

    public float effectValue
    {
        get { return m_value; }
        set { m_value = value; }
    }

    public virtual float getValue(DamageInfo info)
    {
        return m_value;
    }

    public float chance
    {
        get { return m_applyChance; }
        set { m_applyChance = value; }
    }

    /// <summary>The turns left; setting it starts the count anew.</summary>
    public int turn
    {
        get { return m_turn; }
        set { m_turn = value; m_initTurn = value; }
    }

    public float min
    {
        get { return m_min; }
    }

    public float max
    {
        get { return m_max; }
    }

    public bool isPercent
    {
        get { return m_isPercent; }
    }

    public bool isStack
    {
        get { return m_isStack; }
    }

    public bool isWholeBattle
    {
        get { return m_initTurn >= WHOLE_BATTLE; }
    }

    public SkillProcess parentProc
    {
        get { return m_parentProcess; }
    }

    /// <summary>A new roll against the chance each time it is read.</summary>
    public bool canApply
    {
        get { return PriritraUtility.isChanceHit(m_applyChance); }
    }

    public virtual bool isBuff
    {
        get { return m_value >= 0; }
    }

    public virtual OverTimeEffectData clone
    {
        get { return (OverTimeEffectData)MemberwiseClone(); }
    }

    /// <summary>One turn passes; false once the effect has run out.</summary>
    public bool countDown()
    {
        m_turn--;
        return m_turn > 0;
    }
}

/// <summary>
/// The effects of one kind on a unit. A group acts at its trigger point, when the unit's status is triggered there,
/// or is asked by the damage code; its entries count down at each turn's end and go when run out.
/// </summary>
public class OverTimeGroup
{
    protected Trigger_Point m_triggerPoint = Trigger_Point.NONE;
    protected List<OverTimeEffectData> m_dataList = new List<OverTimeEffectData>();
    protected GameObject m_owner;

    public GameObject owner
    {
        set { m_owner = value; }
    }

    public bool isEmpty
    {
        get { return m_dataList.Count == 0; }
    }

    public void add(OverTimeEffectData data)
    {
        m_dataList.Add(data);
    }

    public virtual void trigger(Trigger_Point triggerPoint, DamageInfo damageInfo)
    {
    }

    public virtual bool isTriggered(DamageInfo damageInfo)
    {
        return !isEmpty;
    }

    public virtual void removeAll()
    {
        m_dataList.Clear();
    }

    /// <summary>Drops the effects that last some turns, keeping those of the whole battle.</summary>
    public virtual void removeAllTurnBaseStatus()
    {
        m_dataList.RemoveAll(data => !data.isWholeBattle);
    }

    public virtual void updateTurn()
    {
        m_dataList.RemoveAll(data => !data.countDown());
    }
}

/// <summary>Taunting: while present, the unit's enemies aim their single attacks at it.</summary>
public class TauntGroup : OverTimeGroup
{
    public override void removeAll()
    {
        base.removeAll();
        clearUpEffect();
    }

    public override void removeAllTurnBaseStatus()
    {
        base.removeAllTurnBaseStatus();
        clearUpEffect();
    }

    public override void updateTurn()
    {
        base.updateTurn();
        clearUpEffect();
    }

    protected void clearUpEffect()
    {
        if (isEmpty)
        {
            m_owner.GetComponent<LoopStatusEffectPool>().removeLoopingSkillEffect("FXw_TauntFx");
        }
    }
}

/// <summary>
/// Debuffs the unit carries onto its victims: each time it deals damage, they are applied to the units it hit. They
/// last the battle, unless the unit's statuses are all removed.
/// </summary>
public class StatusOnStrikeGroup : OverTimeGroup
{
    protected List<Debuff> m_debuffList = new List<Debuff>();

    public StatusOnStrikeGroup()
    {
        m_triggerPoint = Trigger_Point.POST_DO_DAMAGE;
    }

    public void addDebuffList(List<Debuff> debuffList)
    {
        foreach (Debuff debuff in debuffList)
        {
            if (!m_debuffList.Contains(debuff))
            {
                m_debuffList.Add(debuff);
            }
        }
    }

    public override void trigger(Trigger_Point triggerPoint, DamageInfo damageInfo)
    {
        if (triggerPoint != m_triggerPoint)
        {
            return;
        }
        foreach (GameObject victim in damageInfo.m_victimGroup.unitList)
        {
            foreach (Debuff debuff in m_debuffList)
            {
                Task applyTask = debuff.generateApplyTask(victim);
                applyTask.Start();
                m_owner.GetComponent<TaskPool>().addTask(applyTask);
            }
        }
    }

    public override bool isTriggered(DamageInfo damageInfo)
    {
        return m_debuffList.Count > 0;
    }

    public override void removeAll()
    {
        base.removeAll();
        m_debuffList.Clear();
    }
}

/// <summary>A status that skills put on their targets: the effects in m_debuffList, each rolled and resisted on its own.</summary>
public abstract class Debuff
{
    protected List<OverTimeEffectData> m_debuffList = new List<OverTimeEffectData>();

    public void addData(OverTimeEffectData newData)
    {
        m_debuffList.Add(newData);
    }

    public abstract IEnumerator applyFlow(GameObject target);

    public virtual Task generateApplyTask(GameObject target)
    {
        return new Task(Service.Get<BattleService>(), applyFlow(target), false);
    }
}

/// <summary>
/// A stat of a unit in battle: its base value, raised or lowered by effects. A fraction scales the base, a flat value
/// adds to it. A new effect from the same process replaces the old one, unless it stacks.
/// </summary>
public class BattleAttribute
{
    protected float m_baseValue;
    protected List<OverTimeEffectData> m_dataList = new List<OverTimeEffectData>();

    public BattleAttribute(float baseValue)
    {
        m_baseValue = baseValue;
    }

    public float baseValue
    {
        get { return m_baseValue; }
        set { m_baseValue = value; }
    }

    public void addStatus(OverTimeEffectData data)
    {
        if (!data.isStack)
        {
            m_dataList.RemoveAll(old => old.parentProc == data.parentProc && old.parentProc != null && old.isPercent == data.isPercent);
        }
        m_dataList.Add(data.clone);
    }

    public void addStatusList(List<OverTimeEffectData> dataList)
    {
        foreach (OverTimeEffectData data in dataList)
        {
            addStatus(data);
        }
    }

    public float getValue(DamageInfo info)
    {
        float percent = 0f;
        float flat = 0f;
        foreach (OverTimeEffectData data in m_dataList)
        {
            if (data.isPercent)
            {
                percent += data.getValue(info);
            }
            else
            {
                flat += data.getValue(info);
            }
        }
        return Mathf.Max(0f, m_baseValue * (1f + percent) + flat);
    }

    /// <summary>The sum of the effects that pass their roll this time: for the effects that act on a chance, on a hit.</summary>
    public float getTriggeredValue()
    {
        float value = 0f;
        foreach (OverTimeEffectData data in m_dataList)
        {
            if (data.canApply)
            {
                value += data.getValue(null);
            }
        }
        return value;
    }

    public bool hasDebuff
    {
        get { return m_dataList.Exists(data => !data.isBuff); }
    }

    public void removeAllDebuffs()
    {
        m_dataList.RemoveAll(data => !data.isBuff);
    }

    public void removeAll()
    {
        m_dataList.Clear();
    }

    public void removeAllTurnBaseStatus()
    {
        m_dataList.RemoveAll(data => !data.isWholeBattle);
    }

    public void updateTurn()
    {
        m_dataList.RemoveAll(data => !data.countDown());
    }
}

/// <summary>A hit as the over-time groups see it: who struck, who was struck, with what, and the damage.</summary>
public class DamageInfo
{
    public UnitGroup m_attackerGroup;
    public UnitGroup m_victimGroup;
    public DamageData m_data;
    public float m_damageSuffered;
    public float m_damageMade;
}

public class UnitGroup
{
    public List<GameObject> unitList = new List<GameObject>();
    public ELEMENT_TYPE elementType;
    public bool isEnergyFieldIgnored;
}

/// <summary>What a hit carries: its element and its power, a multiple of the attack.</summary>
public class DamageData
{
    public ELEMENT_TYPE m_elementType;
    public float m_power = 1f;
}

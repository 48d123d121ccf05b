using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EvbeDor;
using UnityEngine;

/// <summary>
/// A unit in battle: its stats from the unit's level and gear, raised and lowered by effects, its HP and MP, its
/// statuses (the over-time groups; a status is there while its group holds an entry), its passive skills and AI.
/// </summary>
public class BattleUnitData : MonoBehaviour
{
    public BattleUnitInfo unitData;
    public UNIT_SIDE unitSide;
    public int formationIndex;
    public ELEMENT_TYPE elementType;
    public Attack_Type attackType;
    public bool isMob;
    public GameObject heroicProjectile;
    public GameObject normalProjectile;
    public List<GameObject> myKillerList = new List<GameObject>();
    public List<UnitAI> AIList;
    public bool dodgedAnAttack;

    public BattleAttribute ATK, DEF, DEX, REC, HitAccuracy, Dodge, MaxHP, MaxMP, CritChance, CritDamage;
    public BattleAttribute ElementWeaknessBonus, HPDrain, MPDrain, HPGainWhenHitted, MPGainWhenHitted, ComboCoolDownReduction;
    public BattleAttribute[] DebuffResists;

    protected List<NewSkill> m_passiveBuffSkills = new List<NewSkill>();
    protected List<OverTimeGroup> m_groupList = new List<OverTimeGroup>();
    protected float m_hp;
    protected float m_mp;

    public bool isHeroicRushTriggered { get; set; }

    /// <summary>Sets the unit up from a unit at its level; its skills from the first that the AI or a rush does not cast.</summary>
    public virtual void init(Unit unit, UNIT_SIDE side, int formation)
    {
        MUnit meta = unit.getMetaUnit();
        unitData = new BattleUnitInfo { playerUnit = unit, unit = unit.getMetaUnitData() };
        unitSide = side;
        formationIndex = formation;
        isMob = side == UNIT_SIDE.OPPONENT;
        elementType = (ELEMENT_TYPE)meta.UnitElement;
        attackType = meta.AttackType;
        ATK = new BattleAttribute(unit.GetTotalAttack());
        DEF = new BattleAttribute(meta.Def + unit.def_gained);
        DEX = new BattleAttribute(meta.Dex + unit.dex_gained);
        REC = new BattleAttribute(unit.GetTotalRecovery());
        MaxHP = new BattleAttribute(unit.GetTotalHP());
        MaxMP = new BattleAttribute(100f);
        HitAccuracy = new BattleAttribute(1f);
        Dodge = new BattleAttribute(0.05f);
        CritChance = new BattleAttribute(0.05f);
        CritDamage = new BattleAttribute(0f);
        ElementWeaknessBonus = new BattleAttribute(0f);
        HPDrain = new BattleAttribute(0f);
        MPDrain = new BattleAttribute(0f);
        HPGainWhenHitted = new BattleAttribute(0f);
        MPGainWhenHitted = new BattleAttribute(0f);
        ComboCoolDownReduction = new BattleAttribute(0f);
        DebuffResists = new BattleAttribute[(int)Debuff_Type.COUNT];
        for (int i = 0; i < DebuffResists.Length; i++)
        {
            DebuffResists[i] = new BattleAttribute(0f);
        }
        if (attackType == Attack_Type.Caster)
        {
            normalProjectile = Instantiate(Service.Get<EffectAssetService>().orbPrefab, transform.position, Quaternion.identity) as GameObject;
            normalProjectile.transform.SetParent(transform);
        }
        MetaTable<MUnitAI> aiTable = GameUtility.GetMetaManager().GetMetaTable("unit_ai") as MetaTable<MUnitAI>;
        foreach (uint skillId in meta.Skills.Skip(firstPassiveSkill))
        {
            List<MUnitAI> aiRows = aiTable == null ? new List<MUnitAI>() : aiTable.data.Values.Where(ai => ai.UnitId == meta.ID && ai.SkillId == skillId).ToList();
            if (aiRows.Count == 0)
            {
                m_passiveBuffSkills.Add(new NewSkill(new SkillData(skillId, unit.GetSkillLevel(skillId)), Skill_Type.BUFF));
            }
            foreach (MUnitAI aiRow in aiRows)
            {
                AIList = AIList ?? new List<UnitAI>();
                AIList.Add(new UnitAI(gameObject, aiRow, unit.GetSkillLevel(skillId)));
            }
        }
        m_hp = maxHp;
    }

    /// <summary>The skills before this one are not passive: a player unit's first is its heroic rush.</summary>
    protected virtual int firstPassiveSkill
    {
        get { return 0; }
    }

    public int maxHp
    {
        get { return Mathf.Max(1, Mathf.FloorToInt(MaxHP.getValue(null))); }
    }

    public float maxMP
    {
        get { return MaxMP.getValue(null); }
    }

    public int currentHP
    {
        get { return Mathf.CeilToInt(m_hp); }
    }

    public int currentMP
    {
        get { return Mathf.FloorToInt(m_mp); }
    }

    public float HPPercent
    {
        get { return m_hp / maxHp; }
    }

    public float MPPercent
    {
        get { return maxMP > 0 ? m_mp / maxMP : 0f; }
    }

    public bool isKOed
    {
        get { return m_hp <= 0; }
    }

    public bool isStunned { get { return !getStatusOverTimeGroup<StunGroup>().isEmpty; } }
    public bool isSilenced { get { return !getStatusOverTimeGroup<SilenceGroup>().isEmpty; } }
    public bool isPoisoned { get { return !getStatusOverTimeGroup<PoisonGroup>().isEmpty; } }
    public bool isBurn { get { return !getStatusOverTimeGroup<BurnGroup>().isEmpty; } }
    public bool isConfused { get { return !getStatusOverTimeGroup<ConfusionGroup>().isEmpty; } }
    public bool isTaunting { get { return !getStatusOverTimeGroup<TauntGroup>().isEmpty; } }

    public bool isEnergyFieldIgnored
    {
        get { return getStatusOverTimeGroup<IgnoreEnergyFieldGroup>().isTriggered(null); }
    }

    /// <summary>HP as a fraction of the maximum; a unit above 0 stands again.</summary>
    public void setHP(float hpPercent)
    {
        m_hp = hpPercent > 0 ? Mathf.Max(1, Mathf.CeilToInt(hpPercent * maxHp)) : 0f;
        GetComponent<BattleUnitView>().updateIconsAvatarStatus();
    }

    /// <summary>MP as a fraction of the maximum.</summary>
    public void setMP(float mpPercent)
    {
        m_mp = Mathf.Clamp01(mpPercent) * maxMP;
        GetComponent<BattleUnitView>().updateIconsAvatarStatus();
    }

    /// <summary>Changes HP, within 0 and the maximum.</summary>
    public void changeHP(float amount)
    {
        m_hp = Mathf.Clamp(m_hp + amount, 0f, maxHp);
        GetComponent<BattleUnitView>().updateIconsAvatarStatus();
    }

    /// <summary>Adds MP, flat and in percent of the maximum.</summary>
    public void increaseMP(int amount, int percent)
    {
        m_mp = Mathf.Clamp(m_mp + amount + maxMP * percent / 100f, 0f, maxMP);
        GetComponent<BattleUnitView>().updateIconsAvatarStatus();
    }

    public void resetMP()
    {
        setMP(0f);
    }

    public float getRecover(DamageInfo info)
    {
        return REC.getValue(info);
    }

    /// <summary>The factor of a combo's cooldown: 1 leaves it as it is.</summary>
    public float getComboCoolDownReduction(DamageInfo info)
    {
        return Mathf.Clamp01(1f - ComboCoolDownReduction.getValue(info));
    }

    /// <summary>The stat a buff names.</summary>
    public BattleAttribute getAttribute(string name)
    {
        switch (name)
        {
            case "atk": return ATK;
            case "def": return DEF;
            case "dex": return DEX;
            case "rec": return REC;
            case "crit_chance": return CritChance;
            case "crit_dmg": return CritDamage;
            case "dodge": return Dodge;
            case "accuracy": return HitAccuracy;
            default: return null;
        }
    }

    protected IEnumerable<BattleAttribute> attributes
    {
        get
        {
            return new[] { ATK, DEF, DEX, REC, HitAccuracy, Dodge, MaxHP, MaxMP, CritChance, CritDamage, ElementWeaknessBonus, HPDrain, MPDrain,
                HPGainWhenHitted, MPGainWhenHitted, ComboCoolDownReduction }.Concat(DebuffResists);
        }
    }

    /// <summary>The unit's group of a status, made the first time it is asked for.</summary>
    public T getStatusOverTimeGroup<T>() where T : OverTimeGroup, new()
    {
        T group = m_groupList.OfType<T>().FirstOrDefault(g => g.GetType() == typeof(T));
        if (group == null)
        {
            group = new T();
            group.owner = gameObject;
            m_groupList.Add(group);
        }
        return group;
    }

    /// <summary>Adds a copy of a skill's effect, so that units do not share the skill's own.</summary>
    public void addStatusOverTime<T>(OverTimeEffectData data) where T : OverTimeGroup, new()
    {
        getStatusOverTimeGroup<T>().add(data.clone);
    }

    /// <summary>One roll against the unit's resistance to the status.</summary>
    public bool isDebuffResisted(Debuff_Type debuffType, DamageInfo info = null)
    {
        return debuffType < Debuff_Type.COUNT && PriritraUtility.isChanceHit(DebuffResists[(int)debuffType].getValue(info));
    }

    public void triggerStatusOverTime(Trigger_Point triggerPoint, DamageInfo info = null)
    {
        foreach (OverTimeGroup group in m_groupList.ToList())
        {
            group.trigger(triggerPoint, info);
        }
    }

    public IEnumerator triggerStatusOverTimeFlow(Trigger_Point triggerPoint)
    {
        triggerStatusOverTime(triggerPoint);
        yield return null;
    }

    /// <summary>A turn has passed: every effect counts down and those run out go.</summary>
    public IEnumerator updateUnitStatusOverTimesFlow()
    {
        foreach (OverTimeGroup group in m_groupList.ToList())
        {
            group.updateTurn();
        }
        foreach (BattleAttribute attribute in attributes)
        {
            attribute.updateTurn();
        }
        dodgedAnAttack = false;
        GetComponent<BattleUnitView>().updateIconsAvatarStatus();
        yield return null;
    }

    public IEnumerator removeAllStatusFlow()
    {
        foreach (OverTimeGroup group in m_groupList.ToList())
        {
            group.removeAll();
        }
        foreach (BattleAttribute attribute in attributes)
        {
            attribute.removeAllTurnBaseStatus();
        }
        GetComponent<BattleUnitView>().updateIconsAvatarStatus();
        yield return null;
    }

    /// <summary>Drops the effects that last some turns, as a wave ends.</summary>
    public void removeAllTurnBaseStatus()
    {
        foreach (OverTimeGroup group in m_groupList.ToList())
        {
            group.removeAllTurnBaseStatus();
        }
        foreach (BattleAttribute attribute in attributes)
        {
            attribute.removeAllTurnBaseStatus();
        }
        GetComponent<BattleUnitView>().updateIconsAvatarStatus();
    }

    /// <summary>What the unit has for the whole battle: its place in the formation, its gear and its passive skills; null when nothing.</summary>
    public Task generatePassiveBuffTask()
    {
        ParallelTasks task = new ParallelTasks(GetComponent<BattleUnitControl>());
        if (!isMob)
        {
            task.addTask(new BuffFxProcess(formationIndex).generateTask(gameObject));
        }
        foreach (Equipment equipment in unitData.playerUnit.equipment)
        {
            task.addTask(new BuffFxProcess(equipment).generateTask(gameObject));
            task.addTask(new StatusFxProcess(equipment).generateTask(gameObject));
            task.addTask(new StatusResistanceFxProcess(equipment).generateTask(gameObject));
        }
        foreach (NewSkill skill in m_passiveBuffSkills)
        {
            foreach (SkillProcess process in skill.processList)
            {
                task.addTask(process.generateTask(gameObject));
            }
        }
        return task.taskCnt > 0 ? task : null;
    }
}

/// <summary>A unit of the player's (or of the arena opponent's) squad: it has a heroic rush, its first skill, whose cost is its MP.</summary>
public class PlayerUnitData : BattleUnitData
{
    public NewSkill triggeredSkill;

    public override void init(Unit unit, UNIT_SIDE side, int formation)
    {
        base.init(unit, side, formation);
        isMob = false;
        uint[] skills = unit.getMetaUnit().Skills;
        if (skills.Length > 0)
        {
            triggeredSkill = new NewSkill(new SkillData(skills[0], unit.GetSkillLevel(skills[0])), Skill_Type.TRIGGERED);
            MaxMP.baseValue = triggeredSkill.baseMP.getValue(unit.GetSkillLevel(skills[0]));
        }
    }

    protected override int firstPassiveSkill
    {
        get { return 1; }
    }
}

/// <summary>A unit of the scripted boss fight: the damage it takes is preset, to leave it at set shares of its HP.</summary>
public class BossFightUnitData : PlayerUnitData
{
    public float attackAnimationDuration = AnimationPlayer.ATTACK_TIME;
    protected float m_presetHPPercent = -1f;
    protected float m_presetMultiplier = 1f;

    public override void init(Unit unit, UNIT_SIDE side, int formation)
    {
        base.init(unit, side, formation);
        isMob = side == UNIT_SIDE.OPPONENT;
    }

    /// <summary>Hits leave the unit at hpPercent of its HP; a multiplier above 1 shows the blow as critical.</summary>
    public void setDamage(float hpPercent, int totalAttack, float multiplier)
    {
        m_presetHPPercent = hpPercent;
        m_presetMultiplier = multiplier;
    }

    public IEnumerator setDamageFlow(float targetHpPercent, GameObject target, float damageMultiplier)
    {
        target.GetComponent<BossFightUnitData>().setDamage(targetHpPercent, Mathf.FloorToInt(ATK.getValue(null)), damageMultiplier);
        yield return null;
    }

    public void setDefaultAttack(int totalAttack)
    {
        ATK.baseValue = totalAttack;
    }

    /// <summary>
    /// The damage of a hit once a preset is set: down to the preset share, nothing past it until the next preset. The
    /// HP to lose, and whether it shows as critical.
    /// </summary>
    public bool takePresetDamage(out int damage, out bool critical)
    {
        damage = Mathf.Max(0, currentHP - Mathf.CeilToInt(m_presetHPPercent * maxHp));
        critical = m_presetMultiplier > 1f && damage > 0;
        return m_presetHPPercent >= 0;
    }
}

/// <summary>What a battle unit is: the unit at its level (the player's own, or a monster's), and its data row.</summary>
public class BattleUnitInfo
{
    public Unit playerUnit;
    public MUnitData unit;
}

/// <summary>A monster of a stage: its data, its slot and its level.</summary>
public class MobData
{
    public MMobUnitData meta;
    public int formationID;
    public int level = 1;

    public MobData(MMobUnitData meta)
    {
        this.meta = meta;
    }

    /// <summary>The monster as a unit at its level.</summary>
    public Unit createUnit()
    {
        Unit unit = new Unit(meta.DisplayUnit);
        unit.AddExp(unit.GetLevelXP(level));
        return unit;
    }
}

/// <summary>A quest left in the middle: the wave it was at and the state of the six slots of the squad.</summary>
public class BattleResumeData
{
    public int currentWave;
    public List<UnitResumeData> unitResumeDataList = new List<UnitResumeData>();
}

/// <summary>A squad slot's unit when the quest was left: HP and MP as fractions of their maximum.</summary>
public class UnitResumeData
{
    public bool isEmpty = true;
    public float currentHP;
    public float currentMP;
    public bool hasReviveEffect;
}

/*
 * Turns a skill's data into a list of process objects and builds battle tasks from them. The
 * SkillData constructor maps each ProcessData to a process class by its type. The other
 * constructor wraps one given process with no skill data. The pre- and post-damage generators pick
 * non-damage processes by cast point and run their tasks in parallel under the owner's
 * BattleUnitControl.
 */
using UnityEngine;
using System;
using EvbeDor;
using System.Collections.Generic;

public class NewSkill
{
	protected SkillData m_skillData;
	//処理
	protected List<SkillProcess> m_processList;

	public NewSkill(SkillData data, Skill_Type type)
	{
		m_skillData = data;
		m_processList = createSkillProcess(data, type);
	}

    /// <summary>
    /// Without skill data, id returns 0 and baseMP returns a "0;0" attribute.
    /// </summary>
    public NewSkill(SkillProcess process)
    {
        m_skillData = null;
        m_processList = new List<SkillProcess>();
        m_processList.Add(process);
    }

	public List<SkillProcess> processList
	{
		get
		{
			return m_processList;
		}
        set
        {
            m_processList = value;
        }
	}

	public int id
	{
		get
		{
            if (m_skillData != null)
                return m_skillData.id;
            return 0;
		}
	}

	public UnitBaseAttribute baseMP
	{
		get
		{
            if (m_skillData != null)
                return m_skillData.baseMP;
            // A new zero attribute is built on each call rather than shared.
            return new UnitBaseAttribute("0;0");
		}
	}

	//======================================
	//タスク生成

	//前バフスキルタスク生成
	public EvbeDor.Task generatePreDamageSkillTask(GameObject owner)
	{
		// An absent or empty process list yields null rather than an empty task, so callers must
		// handle null.
		if(m_processList == null || m_processList.Count <= 0)
		{
			return null;
		}

        ParallelTasks task = new ParallelTasks(owner.GetComponent<BattleUnitControl>());

        foreach (SkillProcess process in m_processList)
        {
            // Damage processes are never run from here. Null processes and processes without data
            // are skipped as well.
            if (process == null || process.data == null || process.data.type == PROC_TYPE.DAMAGE_FX || process.castPoint != SkillCastPoint.PRE_ATTACK)
                continue;

            task.addTask(process.generateTask(owner));
        }

        // Null is returned when nothing matched; for example, a skill holding only a damage
        // process gives null from both generators.
        return (task.taskCnt > 0) ? task : null;
	}

	//後バフスキルタスク生成
	public EvbeDor.Task generatePostDamageSkillTask(GameObject owner)
	{
		if(m_processList == null || m_processList.Count <= 0)
		{
			return null;
		}
        ParallelTasks task = new ParallelTasks(owner.GetComponent<BattleUnitControl>());

        foreach (SkillProcess process in m_processList)
        {
            if (process == null || process.data == null || process.data.type == PROC_TYPE.DAMAGE_FX || process.castPoint != SkillCastPoint.POST_ATTACK)
                continue;

            task.addTask(process.generateTask(owner));
        }

        return (task.taskCnt > 0) ? task : null;
	}

	/// <summary>
	/// A null SkillData or a null process data list returns an empty list, but baseData itself is
	/// assumed non-null. Null items are skipped, and types not listed become a plain SkillProcess,
	/// all built at data.level.
	/// </summary>
	public List<SkillProcess> createSkillProcess(SkillData data, Skill_Type type)
	{
		List<SkillProcess> result = new List<SkillProcess>();
		if(data == null)
		{
			return result;
		}

		SkillBaseData baseData = data.baseData;
		SkillProcess process = null;
		if(baseData.processDataList == null)
		{
			return result;
		}
		foreach(ProcessData item in baseData.processDataList)
		{
			if(item == null)
			{
				continue;
			}
			switch(item.type)
			{
				case PROC_TYPE.DAMAGE_FX:
					process = new DamageProcess(item, type, data.level);
					break;
				case PROC_TYPE.STATUS_FX:
					process = new StatusFxProcess(item, type, data.level);
					break;
				case PROC_TYPE.BUFF_FX:
					process = new BuffFxProcess(item, type, data.level);
					break;
				case PROC_TYPE.TAUNT_FX:
					process = new TauntFxProcess(item, type, data.level);
					break;
				case PROC_TYPE.RECOVER_FX:
					process = new RecoverFxProcess(item, type, data.level);
					break;
				case PROC_TYPE.HEAL_STATUS:
					process = new HealStatusFxProcess(item, type, data.level);
					break;
				case PROC_TYPE.STATUS_RESISTANCE_FX:
					process = new StatusResistanceFxProcess(item, type, data.level);
					break;
				case PROC_TYPE.STACK_FX:
                    process = new StackFxProcess(item, type, data.level);
					break;
				case PROC_TYPE.REDUCE_HP_MP_FX:
					process = new ReduceHpMpFxProcess(item, type, data.level);
					break;
				case PROC_TYPE.LEECH_HP_FX:
					process = new LeechHpFxProcess(item, type, data.level);
					break;
				case PROC_TYPE.HP_MP_ON_HIT_FX:
					process = new HpMpOnHitFxProcess(item, type, data.level);
					break;
				case PROC_TYPE.REFLECT_FX:
					process = new ReflectFxProcess(item, type, data.level);
					break;
				case PROC_TYPE.IGNORE_DEF_FX:
					process = new IgnoreDefFxProcess(item, type, data.level);
					break;
				case PROC_TYPE.DMG_REDUCTION:
					process = new DmgReductionProcess(item, type, data.level);
					break;
				case PROC_TYPE.ENERGY_FIELD_FX:
					process = new EnergyFieldFxProcess(item, type, data.level);
					break;
				case PROC_TYPE.IGNORE_ENERGY_FIELD_FX:
					process = new IgnoreEnergyFieldFxProcess(item, type, data.level);
					break;
				case PROC_TYPE.LEECH_MP_FX:
					process = new LeechMpFxProcess(item, type, data.level);
					break;
				case PROC_TYPE.HP_MP_ON_ATTACK_FX:
					process = new HpMpOnAttackFxProcess(item, type, data.level);
					break;
				case PROC_TYPE.SHIELD_FX:
					process = new ShieldFxProcess(item, type, data.level);
					break;
				case PROC_TYPE.SHIELD_BREAK_FX:
					process = new ShieldBreakFxProcess(item, type, data.level);
					break;
				case PROC_TYPE.ELEMENT_WEAKNESS_BONUS_FX:
					process = new ElementWeaknessBonusFxProcess(item, type, data.level);
					break;
				case PROC_TYPE.REVIVE_FX:
					process = new ReviveFxProcess(item, type, data.level);
					break;
				case PROC_TYPE.REDUCE_COMBO_COOLDOWN_FX:
					process = new ReduceComboCooldownFXProcess(item, type, data.level);
					break;
				default:
					process = new SkillProcess(item, type, data.level);
					break;
			}

			if(process != null)
			{
				result.Add(process);
			}
		}

		// The first damage process found decides targeting for status effects. If it is
		// multi-target, every STATUS_FX process in the list gets isMultipleTarget true; otherwise
		// they get false.
		DamageProcess multiCheckProc = result.Find(proc => (proc.data.type == PROC_TYPE.DAMAGE_FX)) as DamageProcess;
		if(multiCheckProc != null)
		{
			foreach(SkillProcess proc in result)
			{
				// The cast holds because this method creates every STATUS_FX item as a
				// StatusFxProcess.
				if(proc.data.type == PROC_TYPE.STATUS_FX)
				{
					(proc as StatusFxProcess).isMultipleTarget = multiCheckProc.isMultiTarget;
				}
			}
		}
		return result;
	}
}

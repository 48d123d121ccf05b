/*
 * Builds stat buffs as a map from a stat name to its list of over-time effect entries, then turns
 * that map into a battle task that applies the buffs to the targets. Four constructors fill the
 * map from different sources: skill process data parsed at a skill level, an equipment's eight
 * stats, a formation position bonus read from game variables, and a combo buff type with a
 * percentage. The equipment and formation constructors always target SELF. The combo constructor
 * targets SELF only for a recognised type. generateTask later passes the map and the target list
 * to applyBuffFlow.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using EvbeDor;

public class BuffFxProcess : SkillProcess
{
	[SerializeField]
	protected int m_turn; //ターン数

	[SerializeField]
	protected Dictionary<string, List<OverTimeEffectData>> m_buffMap; //バフ効果

	public BuffFxProcess (ProcessData data, Skill_Type skillType, int skillLevel)
		: base (data, skillType, skillLevel)
	{
		// The cast point is set before the early return, so a process with no variables still
		// counts as pre-attack even though parseData never runs.
		m_castPoint = SkillCastPoint.PRE_ATTACK;
		if(m_processData == null || m_processData.varList == null || m_processData.varList.Count <= 0)
		{
			return;
		}
		parseData();
	}

	public BuffFxProcess(Equipment equipment)
	{
        // With null equipment the map is not created here, but the process data still targets
        // SELF.
        if (equipment != null)
        {
            m_buffMap = new Dictionary<string, List<OverTimeEffectData>>();
            parseEquipData("atk", equipment.Atk);
            parseEquipData("def", equipment.Def);
            parseEquipData("dex", equipment.Dex);
            parseEquipData("rec", equipment.Rec);
            parseEquipData("crit_chance", equipment.CriticalChance);
            parseEquipData("crit_dmg", equipment.CriticalDamage);
            parseEquipData("dodge", equipment.Dodge);
            parseEquipData("accuracy", equipment.HitAccuracy);
        }

		m_processData = new ProcessData();
		m_processData.TargetType = BattleUnitHandler.SELF;
	}
	
	//隊列位置ボーナス
	public BuffFxProcess(int formationID)
	{
		m_processData = new ProcessData();
		m_processData.TargetType = BattleUnitHandler.SELF;
		m_buffMap = new Dictionary<string, List<OverTimeEffectData>>();
		
		// Two formation IDs share each position: IDs 0–1 give 0 (front, atk), 2–3 give 1 (mid,
		// def), and 4–5 give 2 (back, def and rec). A negative ID such as -1 floors to -1, and IDs
		// from 6 up give 3 or more, so those leave the map empty.
		int pos = Mathf.FloorToInt(formationID/2f);
		if(pos == 0)
		{
			float value = 0f;
			MCustomVariable custom = GameUtility.GetMetaManager().GetMetaObject((long)GameConstant.FRONT_ALLY_ATK_BUFF, "game_variables") as MCustomVariable;
			if(custom != null)
			{
				// float.TryParse sets value to 0 on failure, so a missing or unparsable variable
				// yields a zero buff instead of an error.
				float.TryParse(custom.Value, out value);
			}
			OverTimeEffectData data = new OverTimeEffectData(this, value, OverTimeEffectData.WHOLE_BATTLE, false, false);

			List<OverTimeEffectData> list = new List<OverTimeEffectData>();
			list.Add(data);
			m_buffMap.Add("atk", list);
		}else if(pos == 1)
		{
			float value = 0f;
			MCustomVariable custom = GameUtility.GetMetaManager().GetMetaObject((long)GameConstant.MID_ALLY_DEF_BUFF, "game_variables") as MCustomVariable;
			if(custom != null)
			{
				float.TryParse(custom.Value, out value);
			}
			OverTimeEffectData data = new OverTimeEffectData(this, value, OverTimeEffectData.WHOLE_BATTLE, false, false);

			List<OverTimeEffectData> list = new List<OverTimeEffectData>();
			list.Add(data);
			m_buffMap.Add("def", list);
		}else if(pos == 2)
		{
			float defValue = 0f;
			MCustomVariable defCustom = GameUtility.GetMetaManager().GetMetaObject((long)GameConstant.BACK_ALLY_DEF_BUFF, "game_variables") as MCustomVariable;
			if(defCustom != null)
			{
				float.TryParse(defCustom.Value, out defValue);
			}
			OverTimeEffectData defData = new OverTimeEffectData(this, defValue, OverTimeEffectData.WHOLE_BATTLE, false, false);

			List<OverTimeEffectData> defList = new List<OverTimeEffectData>();
			defList.Add(defData);
			m_buffMap.Add("def", defList);
			
			float recValue = 0f;
			MCustomVariable recCustom = GameUtility.GetMetaManager().GetMetaObject((long)GameConstant.BACK_ALLY_REC_BUFF, "game_variables") as MCustomVariable;
			if(recCustom != null)
			{
				float.TryParse(recCustom.Value, out recValue);
			}
			OverTimeEffectData recData = new OverTimeEffectData(this, recValue, OverTimeEffectData.WHOLE_BATTLE, false, false);

			List<OverTimeEffectData> recList = new List<OverTimeEffectData>();
			recList.Add(recData);
			m_buffMap.Add("rec", recList);
		}
	}

	//Combo Buff
	public BuffFxProcess(COMBO_BUFF_TYPE type, int value)
	{
		// Types other than the four listed leave statusName empty, so neither the map nor the
		// process data is created.
		string statusName = string.Empty;
		switch(type)
		{
			case COMBO_BUFF_TYPE.ATK_BUFF:
				statusName = "atk";
			break;
			case COMBO_BUFF_TYPE.DEF_BUFF:
				statusName = "def";
			break;
			case COMBO_BUFF_TYPE.DEX_BUFF:
				statusName = "dex";
			break;
			case COMBO_BUFF_TYPE.REC_BUFF:
				statusName = "rec";
			break;
		}

		if(string.IsNullOrEmpty(statusName) == false)
		{
			m_buffMap = new Dictionary<string, List<OverTimeEffectData>>();
			List<OverTimeEffectData> list = new List<OverTimeEffectData>();
			// The combo value is a percentage, so 25 becomes 0.25, and it lasts COMBO_BUFF_TURN
			// turns.
			list.Add(new OverTimeEffectData(this, (float)value/100f, PriritraConstant.COMBO_BUFF_TURN, true));
			m_buffMap.Add(statusName, list);
			
			m_processData = new ProcessData();
			m_processData.TargetType = BattleUnitHandler.SELF;
		}
	}

	/// <summary>
	/// Dictionary.Add throws on a repeated key, so each stat name may be passed only once.
	/// m_buffMap must already exist before this is called.
	/// </summary>
	protected void parseEquipData(string type, float value)
	{
		OverTimeEffectData data = new OverTimeEffectData(this, value, OverTimeEffectData.WHOLE_BATTLE, false, false);

		List<OverTimeEffectData> list = new List<OverTimeEffectData>();
		list.Add(data);
		m_buffMap.Add(type, list);
	}

	protected virtual void parseData()
	{
		m_buffMap = new Dictionary<string, List<OverTimeEffectData>>();

		//TURN
		m_turn = parseTurnData(m_skillLevel, 8);
		// A negative turn count leaves the freshly created empty map in place.
		if(m_turn < 0)
		{
			return;
		}

		// parseBuffData replaces the empty map created above.
		m_buffMap = parseBuffData(4, m_skillLevel, m_turn, true);
	}

	// バフスキルタスク生成
	public override EvbeDor.Task generateTask(GameObject owner)
	{
		BattleUnitControl ownerBattleControl = owner.GetComponent<BattleUnitControl>();

		// Create target list
		List<GameObject> targetList = getTargetList(owner);

		return new EvbeDor.Task(ownerBattleControl, applyBuffFlow(m_buffMap, targetList), false);
	}
}

/*
 * Grants targets a damage-reflect status before the attack, with values scaled by skill level. The
 * constructor parses a percent value, a flat value, a trigger chance and a turn count once.
 * generateTask wraps applyReflectFlow, which gives each target one DmgReflectGroup entry per
 * positive value and attaches the reflect visual.
 */
using UnityEngine;
using EvbeDor;
using System.Collections;
using System.Collections.Generic;

public class ReflectFxProcess : SkillProcess {
	#region Variable
	// deliver status effect --> percent damage reflect
	protected float m_dmgPercent = 0f;
	// deliver status effect --> flat damage reflect
	protected float m_dmg = 0f;
	// chance to trigger 
	protected float m_chance = 0f;
	// turn to keep
	protected int m_turn = 0;
	
	#endregion
	
	#region Methods
	public ReflectFxProcess(ProcessData data, Skill_Type skillType, int skillLevel):base(data, skillType, skillLevel) {
		this.m_castPoint = SkillCastPoint.PRE_ATTACK;
		// parseData reads entries 0 to 2, so the list needs at least three entries; an empty list
		// leaves every value at zero and the flow adds nothing.
		if (this.m_processData == null || this.m_processData.varList == null || this.m_processData.varList.Count <= 0)
			return;
		
		this.parseData();
	}

	public override Task generateTask(GameObject owner) {
		List<GameObject> targetList = this.getTargetList(owner);
		return new Task(owner.GetComponent<BattleUnitControl>(), this.applyReflectFlow(targetList), false);
	}
	
	protected IEnumerator applyReflectFlow(List<GameObject> targetList) {
		foreach (GameObject target in targetList) {
			// Percent and flat reflect are separate entries, told apart by the true or false
			// passed after the turn count; when both are positive, the target gets two entries and
			// the visual is requested twice.
			if (this.m_dmgPercent > 0f) {
				target.GetComponent<BattleUnitData>().
					addStatusOverTime<DmgReflectGroup>(new OverTimeEffectData(this, this.m_dmgPercent, this.m_turn, true, this.m_chance));
				target.GetComponent<LoopStatusEffectPool>().
					addLoopSkillEffect(target, "FXw_ReflectFx", Unit_Relate_Pos_Type.FEET, false);
			}
			
			if (this.m_dmg > 0) {
				target.GetComponent<BattleUnitData>().
					addStatusOverTime<DmgReflectGroup>(new OverTimeEffectData(this, this.m_dmg, this.m_turn, false, this.m_chance));
				target.GetComponent<LoopStatusEffectPool>().
					addLoopSkillEffect(target, "FXw_ReflectFx", Unit_Relate_Pos_Type.FEET, false);
			}
		}
		yield return null;
	}
	protected void parseData() {
		string[] paramList;
		
		paramList = PriritraUtility.splitParam(this.m_processData.varList[0]);
		// Base and per-level growth are both percent, e.g. base 10 and growth 2 at level 3 give
		// 0.10 + 0.06 = 0.16.
		if (paramList != null && paramList.Length == 2)
			this.m_dmgPercent += float.Parse(paramList[0]) / 100f + float.Parse(paramList[1]) * this.m_skillLevel / 100f;
		
		paramList = PriritraUtility.splitParam(this.m_processData.varList[1]);
		if (paramList != null && paramList.Length == 2)
			this.m_dmg += float.Parse(paramList[0]) + float.Parse(paramList[1]) * this.m_skillLevel;
	
		paramList = PriritraUtility.splitParam(this.m_processData.varList[2]);
		if (paramList != null && paramList.Length == 2)
			this.m_chance += float.Parse(paramList[0]) / 100f + float.Parse(paramList[1]) * this.m_skillLevel / 100f;
		
		this.m_turn = this.parseTurnData(this.m_skillLevel, 3);
	}
	#endregion
}

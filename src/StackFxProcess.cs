/*
 * Reads buff data as BuffFxProcess does but passes true for both final flags of parseBuffData, and
 * casts before the attack.
 */
using UnityEngine;
using EvbeDor;
using System.Collections.Generic;

public class StackFxProcess : BuffFxProcess {
	#region Variable

	#endregion
	
	#region Methods
	public StackFxProcess(ProcessData data, Skill_Type skillType, int skillLevel):base(data, skillType, skillLevel) {
		this.m_castPoint = SkillCastPoint.PRE_ATTACK;
	}
	
	protected override void parseData() {
		this.m_buffMap = new Dictionary<string, List<OverTimeEffectData>>();
		
		this.m_turn = this.parseTurnData(this.m_skillLevel, 8);
		// A negative turn count keeps the freshly reset, empty buff map.
		if (this.m_turn < 0)
			return;
		
		this.m_buffMap = this.parseBuffData(4, this.m_skillLevel, this.m_turn, true,  true);
	}
	#endregion
}

/*
 * Grants debuff resistances, either from skill variables for a set number of turns or from
 * equipment for the whole battle. Both paths fill a map from resistance name to effect data.
 * generateTask wraps applyResistFlow, which in its first step adds each list to the matching slot
 * of every target's DebuffResists.
 */
using UnityEngine;
using EvbeDor;
using System.Collections;
using System.Collections.Generic;

public class StatusResistanceFxProcess : SkillProcess {
	#region Variable
	[SerializeField]
	private Dictionary<string, List<OverTimeEffectData>> m_resistDataMap = new Dictionary<string, List<OverTimeEffectData>>();
	[SerializeField]
	protected int m_turn = 0;

	#endregion
	
	#region Methods
	public StatusResistanceFxProcess(ProcessData data, Skill_Type skillType, int skillLevel):base(data, skillType, skillLevel) {
		this.m_castPoint = SkillCastPoint.PRE_ATTACK;
		if (this.m_processData == null || this.m_processData.varList == null || this.m_processData.varList.Count <= 0)
			return;
		
		// The guard leaves the map empty, so the task then adds nothing.
		this.parseData();
	}
	
	public StatusResistanceFxProcess(Equipment equipment) {
		if (equipment != null) {
			m_resistDataMap = new Dictionary<string, List<OverTimeEffectData>>();
			// Each name is added once, for the whole battle; Dictionary.Add would throw if a name
			// repeated.
			this.parseEquipData("injuray", equipment.ResistInjury);
			this.parseEquipData("weakness", equipment.ResistWeakness);
			this.parseEquipData("slow", equipment.ResistSlow);
			this.parseEquipData("sickness", equipment.ResistSickness);
			this.parseEquipData("blind", equipment.ResistBlind);
			this.parseEquipData("cripple", equipment.ResistCripple);
			this.parseEquipData("poison", equipment.ResistPoison);
			this.parseEquipData("stun", equipment.ResistStun);
			this.parseEquipData("silence", equipment.ResistSilence);
			this.parseEquipData("burn", equipment.ResistBurn);
			this.parseEquipData("confusion", equipment.ResistConfuse);
		}
		// The equipment path always targets the owner.
		this.m_processData = new ProcessData();
		this.m_processData.TargetType = BattleUnitHandler.SELF;
	}
	
	protected void parseEquipData(string type, float value) {
		// Equipment resistances carry no level growth: the raw stat becomes the value.
		OverTimeEffectData newData = new OverTimeEffectData(this, value, OverTimeEffectData.WHOLE_BATTLE, false, false);
		List<OverTimeEffectData> resistList = new List<OverTimeEffectData>();
		resistList.Add(newData);
		this.m_resistDataMap.Add(type, resistList);
	}
	
	protected void parseData() {
		this.m_resistDataMap = new Dictionary<string, List<OverTimeEffectData>>();
		
		this.m_turn = this.parseTurnData(this.m_skillLevel, 8);
		// A negative turn count returns early and leaves the map just reset to empty.
		if (this.m_turn < 0)
			return;
		
		this.m_resistDataMap = this.parseBuffData(4, this.m_skillLevel, this.m_turn, false, false);
	}
	
	public override Task generateTask(GameObject owner) {
		List<GameObject> targetList = this.getTargetList(owner);
		
		// The map is captured when the task is created; the flow does all its work in the first
		// step and then yields once.
		return new Task(owner.GetComponent<BattleUnitControl>(), this.applyResistFlow(this.m_resistDataMap, targetList), false);
	}
	
	protected void applyResists(Dictionary<string, List<OverTimeEffectData>> resistMap, List<GameObject> targetList) {
		// A null or empty target list applies nothing.
		if (targetList == null || targetList.Count <= 0)
			return;
		
		// Names are in the outer loop and targets in the inner one, so each target receives every
		// list; the same list object is passed to each target.
		foreach (string resistType in resistMap.Keys) {
			foreach (GameObject target in targetList) {
				applyResist(target, resistType, resistMap[resistType]);
			}
		}
	}
	
	protected IEnumerator applyResistFlow(Dictionary<string, List<OverTimeEffectData>> resistMap, List<GameObject> targetList) {
		this.applyResists(resistMap, targetList);
		yield return null;
	}
	
	protected void applyResist(GameObject target, string resistType, List<OverTimeEffectData> resistDataList) {
		BattleUnitData targetData = target.GetComponent<BattleUnitData>();
		
		// Each name maps to a fixed slot of DebuffResists; only these exact names are handled, and
		// any other key is ignored without a log.
		switch (resistType) {
		case "injuray":
			targetData.DebuffResists[4].addStatusList(resistDataList);
			break;
		case "weakness":
			targetData.DebuffResists[1].addStatusList(resistDataList);
			break;
		case "slow":
			targetData.DebuffResists[6].addStatusList(resistDataList);
			break;
		case "sickness":
			targetData.DebuffResists[7].addStatusList(resistDataList);
			break;
		case "blind":
			targetData.DebuffResists[8].addStatusList(resistDataList);
			break;
		case "cripple":
			targetData.DebuffResists[10].addStatusList(resistDataList);
			break;
		case "poison":
			targetData.DebuffResists[0].addStatusList(resistDataList);
			break;
		case "stun":
			targetData.DebuffResists[2].addStatusList(resistDataList);
			break;
		case "silence":
			targetData.DebuffResists[3].addStatusList(resistDataList);
			break;
		case "burn":
			targetData.DebuffResists[9].addStatusList(resistDataList);
			break;
		case "confusion":
			targetData.DebuffResists[5].addStatusList(resistDataList);
			break;
		// The keyword all adds the same list to all eleven slots, 0 through 10.
		case "all":
			targetData.DebuffResists[4].addStatusList(resistDataList);
			targetData.DebuffResists[1].addStatusList(resistDataList);
			targetData.DebuffResists[6].addStatusList(resistDataList);
			targetData.DebuffResists[7].addStatusList(resistDataList);
			targetData.DebuffResists[8].addStatusList(resistDataList);
			targetData.DebuffResists[10].addStatusList(resistDataList);
			targetData.DebuffResists[0].addStatusList(resistDataList);
			targetData.DebuffResists[2].addStatusList(resistDataList);
			targetData.DebuffResists[3].addStatusList(resistDataList);
			targetData.DebuffResists[9].addStatusList(resistDataList);
			targetData.DebuffResists[5].addStatusList(resistDataList);
			break;
		}
	}
	#endregion
}

/*
 * Puts shields on targets before the attack and shows a shield visual only when a target gains its
 * first one. The constructor builds shieldCount identical ShieldEffectData entries from the HP,
 * defence, element and turn variables. generateTask runs applyFlow beside an empty step in a
 * parallel task, and applyFlow adds every entry to each target's ShieldGroup.
 */
using UnityEngine;
using EvbeDor;
using System.Collections;
using System.Collections.Generic;

public class ShieldFxProcess : SkillProcess {
	#region Variable
	// shield effect data
	protected List<ShieldEffectData> m_dataList = new List<ShieldEffectData>();
	#endregion
	
	#region Methods
	public ShieldFxProcess(ProcessData data, Skill_Type skillType, int skillLevel):base(data, skillType, skillLevel) {
		this.m_castPoint = SkillCastPoint.PRE_ATTACK;
		if (this.m_processData == null || this.m_processData.varList == null || this.m_processData.varList.Count <= 0)
			return;
		
		this.parseData();
	}
	
	public override Task generateTask(GameObject owner) {
		List<GameObject> targetList = this.getTargetList(owner);

		ParallelTasks applyTasks = new ParallelTasks(owner.GetComponent<BattleUnitControl>());
		applyTasks.addTask(this.emptyFlow());
		applyTasks.addTask(this.applyFlow(targetList));
		
		return applyTasks;
	}
	
	protected IEnumerator applyFlow(List<GameObject> targetList) {
		
		foreach (GameObject target in targetList) {
			BattleUnitData targetData = target.GetComponent<BattleUnitData>();
			// Comparing emptiness before and after adding keeps the looping visual from being
			// added again when a target already holds a shield.
			bool wasEmpty = targetData.getStatusOverTimeGroup<ShieldGroup>().isEmpty;
			foreach(ShieldEffectData data in m_dataList) {
				targetData.addStatusOverTime<ShieldGroup>(data);
			}
			bool isEmpty = targetData.getStatusOverTimeGroup<ShieldGroup>().isEmpty;

			if (wasEmpty && !isEmpty) {
				target.GetComponent<LoopStatusEffectPool>().
					addLoopSkillEffect(target, "FXw_Generic_ShieldFx", 
						Unit_Relate_Pos_Type.WAIST, true);
			}
		}

		yield return null;
	}
	
	protected void parseData() {
		int shieldCount = 1;
		// On a failed parse TryParse sets shieldCount to 0, so the error is logged and no shields
		// are built.
		if (!int.TryParse(this.m_processData.varList[3], out shieldCount))
			D.Error("[ERROR]ShieldFxProcess->parseData: invalid shield count var " + this.m_processData.varList[3]);
					
		int turn = this.parseTurnData(this.m_skillLevel, 4);
			
		// hp
		string[] paramList;
		float hp = 0f;
		paramList = PriritraUtility.splitParam(this.m_processData.varList[0]);
		// Flat values are base plus growth per level, e.g. 100 and 20 at level 3 give 160 HP.
		if (paramList != null && paramList.Length == 2)
			hp += float.Parse(paramList[0]) + float.Parse(paramList[1]) * this.m_skillLevel;
		// def
		paramList = PriritraUtility.splitParam(this.m_processData.varList[1]);
		float def = 0f;
		if (paramList != null && paramList.Length == 2)
			def += float.Parse(paramList[0]) + float.Parse(paramList[1]) * this.m_skillLevel;
		
		ELEMENT_TYPE element = PriritraUtility.parseElementType(this.m_processData.varList[2]);
		
		this.m_dataList = new List<ShieldEffectData>();
		// Each shield is a separate object with the same values, so a count of 2 gives a target
		// two equal shields.
		for (int i = 0; i < shieldCount; i++) {
			ShieldEffectData shieldData = new ShieldEffectData(this);
			shieldData.hp = hp;
			shieldData.def = def;
			shieldData.elementType = (int)element;
			shieldData.turn = turn;
	
			this.m_dataList.Add(shieldData);
		}
	}
	#endregion
}

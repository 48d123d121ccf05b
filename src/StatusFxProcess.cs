/*
 * Applies debuffs built from skill variables or from equipment stats. Skills aimed at enemies cast
 * after the attack and return parallel apply tasks, one per target and debuff. Skills aimed at
 * allies cast before it and hand the debuff list to each target's StatusOnStrikeGroup. Both parse
 * paths group data by debuff type through getDebuff, so each type appears once with one or more
 * data entries.
 */
using UnityEngine;
using EvbeDor;
using System.Collections;
using System.Collections.Generic;

public class StatusFxProcess : SkillProcess {
	#region Variable
	[SerializeField]
	protected int m_turn = 0;
	[SerializeField]
	protected List<Debuff> m_debuffList = new List<Debuff>();
	protected bool m_isMultipleTarget = true;
	#endregion
	
	#region Methods
	public StatusFxProcess(ProcessData data, Skill_Type skillType, int skillLevel):base(data, skillType, skillLevel) {
		if (this.m_processData == null || this.m_processData.varList == null || this.m_processData.varList.Count <= 0)
			return;
		
		// The cast point is chosen only after the guard, so an empty variable list leaves it unset
		// here.
		if (this.m_processData.isTargetingAlly)
			this.m_castPoint = SkillCastPoint.PRE_ATTACK;
		else
			this.m_castPoint = SkillCastPoint.POST_ATTACK;
		
		this.parseData();
	}
	
	/// <summary>
	/// On the equipment path, the list is rebuilt only when equipment is given, and the process
	/// targets its owner with skill type BUFF; each stat becomes a debuff with its own value, turn
	/// count and chance.
	/// </summary>
	public StatusFxProcess(Equipment equipment) {
		if (equipment != null) {
			this.m_debuffList = new List<Debuff>();
			parseEquipData(typeof(InjuryDebuff), equipment.Injury);
			parseEquipData(typeof(WeaknessDebuff), equipment.Weakness);
			parseEquipData(typeof(SlowDebuff), equipment.Slow);
			parseEquipData(typeof(SicknessDebuff), equipment.Sickness);
			parseEquipData(typeof(BlindDebuff), equipment.Blind);
			parseEquipData(typeof(CrippleDebuff), equipment.Cripple);
			parseEquipData(typeof(PoisonDebuff), equipment.Poison);
			parseEquipData(typeof(StunDebuff), equipment.Stun);
			parseEquipData(typeof(SilenceDebuff), equipment.Silence);
			parseEquipData(typeof(BurnDebuff), equipment.Burn);
		}
		this.m_processData = new ProcessData();
		this.m_processData.TargetType = BattleUnitHandler.SELF;
		this.m_skillType = Skill_Type.BUFF;
	}
	
	public bool isMultipleTarget {
		set {this.m_isMultipleTarget = value;}
	}
	protected virtual void parseData() {
			// A negative turn count leaves m_debuffList empty, with no debuffs parsed.
			this.m_turn = this.parseTurnData(this.m_skillLevel, 8);
			if (this.m_turn < 0)
				return;

			m_debuffList = this.parseDeBuff(4, this.m_skillLevel, this.m_turn);
		}
	protected void parseEquipData(System.Type type, StatusData data) {
		OverTimeEffectData newData = new OverTimeEffectData(this, data.m_value, 
			data.m_turn, false, data.m_chance);
		// Find-or-create keeps one Debuff per type; each call here uses a different type, so each
		// type ends up with a single entry.
		Debuff debuff = this.getDebuff(this.m_debuffList, type);
		debuff.addData(newData);
	}
	
	#region implement abstract methods in SKillProcess
	public override List<GameObject> getTargetList(GameObject owner) {
		BattleUnitHandler handler = Service.Get<BattleService>().battleManager.GetComponent<BattleUnitHandler>();
		// m_isMultipleTarget defaults to true and changes only through the setter.
		return handler.getTarget(owner, m_processData.TargetType, false, m_isMultipleTarget);
	}
	
	public override Task generateTask(GameObject owner) {
		List<GameObject> targetList = this.getTargetList(owner);
		if (!this.m_processData.isTargetingAlly) {
			ParallelTasks applyTasks = new ParallelTasks(owner.GetComponent<BattleUnitControl>());
			foreach(GameObject target in targetList) {
				foreach (Debuff debuff in this.m_debuffList) {
					applyTasks.addTask(debuff.generateApplyTask(target));
				}					
			}
			// Returns null instead of an empty task when no debuff was built or no target was
			// found, so callers must accept null.
			return applyTasks.taskCnt > 0 ? applyTasks : null;
		}
		else
			return new Task(owner.GetComponent<BattleUnitControl>(), passiveBuffFlow(targetList), false);
	}
	#endregion
	
	#region internal impl
	protected IEnumerator passiveBuffFlow(List<GameObject> targetList) {
		foreach (GameObject target in targetList) {
			StatusOnStrikeGroup group = target.GetComponent<BattleUnitData>().getStatusOverTimeGroup<StatusOnStrikeGroup>();
			group.addDebuffList(this.m_debuffList);
		}
		yield return null;
	}
	
	protected Debuff getDebuff(List<Debuff> debuffList, System.Type type) {
		Debuff retDebuff = debuffList.Find((Debuff debuff) => {
			// IsInstanceOfType also matches subclasses of the requested type.
			return type.IsInstanceOfType(debuff);
		});
		if (retDebuff == null) {
			// A missing type is created through its parameterless constructor and appended, so
			// later lookups reuse that instance.
			retDebuff = System.Activator.CreateInstance(type) as Debuff;
			debuffList.Add(retDebuff);
		}
		return retDebuff;
	}
	
	protected List<Debuff> parseDeBuff(int debuffCount, int skillLevel, int turn, int startIndex = 0) {
		List<Debuff> debuffList = new List<Debuff>();
		for (int i=0; i<debuffCount; i++) {
			// Entries come in pairs from startIndex: a type name, then four numbers for chance,
			// chance growth, value and value growth. With debuffCount 4 and startIndex 0, this
			// reads entries 0 to 7.
			string debuffType = this.m_processData.varList[2*i+startIndex];
			string[] args = PriritraUtility.splitParam(this.m_processData.varList[2*i+1+startIndex]);
			if (args == null || args.Length != 4) {
				D.Warn("[ERROR]StatusFxProcess->parseDebuffData: invalid buff" + 
					i + ": " + debuffType + "-" + this.m_processData.varList[2*i+1]);
				// A malformed entry is logged and skipped; the other entries still parse.
				continue;
			}
			
			float percentChance = float.Parse(args[0])/100f;
			float percentChanceUp = float.Parse(args[1])/100f;
			float fixedValue = float.Parse(args[2]);
			float fixedValueUp = float.Parse(args[3]);

			// The value is negated, e.g. args 20, 5, 10, 2 at level 3 give chance 0.20 + 0.15 =
			// 0.35 and value -(10 + 6) = -16.
			OverTimeEffectData newData = new OverTimeEffectData(this, 
				-(fixedValue + skillLevel * fixedValueUp), 
				turn, 
				false, 	// no percent
				percentChance + skillLevel * percentChanceUp);

			// An unknown type name matches no case, and its data is dropped without a log.
			switch (debuffType) {
			case "injury":
			case "injuray":
				this.getDebuff(debuffList, typeof(InjuryDebuff)).addData(newData);
				break;
			case "weakness":
				this.getDebuff(debuffList, typeof(WeaknessDebuff)).addData(newData);
				break;
			case "slow":
				this.getDebuff(debuffList, typeof(SlowDebuff)).addData(newData);
				break;
			case "sickness":
				this.getDebuff(debuffList, typeof(SicknessDebuff)).addData(newData);
				break;
			case "blind":
				this.getDebuff(debuffList, typeof(BlindDebuff)).addData(newData);
				break;
			case "poison":
				this.getDebuff(debuffList, typeof(PoisonDebuff)).addData(newData);
				break;
			case "stun":
				this.getDebuff(debuffList, typeof(StunDebuff)).addData(newData);
				break;
			case "silence":
				this.getDebuff(debuffList, typeof(SilenceDebuff)).addData(newData);
				break;
			case "burn":
				this.getDebuff(debuffList, typeof(BurnDebuff)).addData(newData);
				break;
			case "confusion":
				this.getDebuff(debuffList, typeof(ConfusionDebuff)).addData(newData);
				break;
			case "cripple":
				this.getDebuff(debuffList, typeof(CrippleDebuff)).addData(newData);
				break;
			// The keyword all adds the same data object to every debuff type in the cases above.
			case "all":
				this.getDebuff(debuffList, typeof(InjuryDebuff)).addData(newData);
				this.getDebuff(debuffList, typeof(WeaknessDebuff)).addData(newData);
				this.getDebuff(debuffList, typeof(SlowDebuff)).addData(newData);
				this.getDebuff(debuffList, typeof(SicknessDebuff)).addData(newData);
				this.getDebuff(debuffList, typeof(BlindDebuff)).addData(newData);
				this.getDebuff(debuffList, typeof(PoisonDebuff)).addData(newData);
				this.getDebuff(debuffList, typeof(StunDebuff)).addData(newData);
				this.getDebuff(debuffList, typeof(SilenceDebuff)).addData(newData);
				this.getDebuff(debuffList, typeof(BurnDebuff)).addData(newData);
				this.getDebuff(debuffList, typeof(ConfusionDebuff)).addData(newData);
				this.getDebuff(debuffList, typeof(CrippleDebuff)).addData(newData);
				break;
			}
		}
		return debuffList;
	}
	#endregion
	#endregion
}

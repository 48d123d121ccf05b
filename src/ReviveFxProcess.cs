/*
 * Revives knocked-out targets after an attack, either by restoring the fallen unit or by spawning
 * a replacement monster at its position. generateTask builds a linked task list holding mainFlow
 * and an empty step. For each KO'ed target, mainFlow rolls the chance and, on a hit, adds an
 * effect task and a reviveFlow step to that same list. The HP fraction, optional replacement unit
 * ID and chance are parsed once in the constructor.
 */
using UnityEngine;
using EvbeDor;
using System.Collections;
using System.Collections.Generic;

public class ReviveFxProcess : SkillProcess {
	#region Variable
	// hp percent restored on revive
	protected float m_hpPercent = 0f; 
	// chance to trigger set skill
	protected float m_chance = 0f;
	// skill cnt to trigger per turn per character
	protected int m_limit = 0;
	
	// false resurrect
	protected int m_reviveUnitID = 0;
	
	#endregion
	
	#region Methods
	public ReviveFxProcess(ProcessData data, Skill_Type skillType, int skillLevel):base(data, skillType, skillLevel) {
		this.m_castPoint = SkillCastPoint.POST_ATTACK;
		if (this.m_processData == null || this.m_processData.varList == null || this.m_processData.varList.Count <= 0)
			return;
		
		this.parseData();
	}
	
	public override Task generateTask(GameObject owner) {
		LinkListTask mainTaskFlow = new LinkListTask(owner.GetComponent<BattleUnitControl>());
		
		mainTaskFlow.addTask(this.mainFlow(owner, mainTaskFlow));
		mainTaskFlow.addTask(this.emptyFlow());
		
		return mainTaskFlow;
	}
	
	protected IEnumerator mainFlow(GameObject owner, LinkListTask parent) {
		List<GameObject> targetList = this.getTargetList(owner);
		Task reviveTask = null;
		
		foreach (GameObject target in targetList) {
			BattleUnitData targetData = target.GetComponent<BattleUnitData>();
			// Standing targets are skipped, and each KO'ed target rolls on its own, so one cast
			// can revive several units.
			if (targetData.isKOed && PriritraUtility.isChanceHit(this.m_chance)) {
				reviveTask = new EffectTask(owner, 
					Service.Get<EffectAssetService>().reviveEffectPrefab, 
					owner.transform.position, false);
				parent.addTask(reviveTask);
				parent.addTask(this.reviveFlow(target));
			}
		}
		yield return null;
	}
	
	protected IEnumerator reviveFlow(GameObject target) {
		BattleUnitData targetData = target.GetComponent<BattleUnitData>();
		BattleUnitView targetView = target.GetComponent<BattleUnitView>();
		AnimationPlayer targetPlayer = target.GetComponent<AnimationPlayer>();
	
		D.Error(targetData, false);
		
		// An ID of 0, or one equal to the target's own unit ID, revives the target in place; any
		// other ID leaves the fallen target as it is and spawns that monster at its death position
		// instead.
		if (m_reviveUnitID == 0 || targetData.unitData.unit.ID == m_reviveUnitID)  {
			targetData.setHP(this.m_hpPercent);
			targetPlayer.play(UnitAnimName.IDLE, true);	
			targetView.hpBar.SetActive(true);
			
			// Mobs get HP and animation only; other units also get MP set to 1 and the UI
			// callback.
			if (!targetData.isMob) {
				targetData.setMP(1f);
				// char/mob need to handle the difference of PlayerAvatarBaseUI/MonsterAvatarBaseUI
				Service.Get<BattleService>().battleUI.onPlayerRevive(target);
			}
		} else {
			MMobUnitData reviveMeta = (MMobUnitData)GameLoader.Instance.MetaDataManager.
				GetMetaObject(m_reviveUnitID, "monster_data");
			MobData reviveData = new MobData(reviveMeta);
			reviveData.formationID = targetData.formationIndex;
			BattleUnitHandler unitHandler = Service.Get<BattleService>().battleManager.GetComponent<BattleUnitHandler>();		
			Vector3 deathPos = target.transform.position;
			
			// The spawned unit gets the current turn's action list, and its passive buff task, if
			// any, is started and queued in its own task pool.
			GameObject unit = unitHandler.initOpponent(reviveData, false);
			unit.transform.position = deathPos;
			
			// create appendix tasks
			unit.GetComponent<BattleUnitControl>().generateActionListForOneTurn(
				Service.Get<BattleService>().battleManager.GetComponent<BattleControl>().turn);
			Task passiveBuffTask = unit.GetComponent<BattleUnitData>().generatePassiveBuffTask();
			if (passiveBuffTask != null) {
				passiveBuffTask.Start();
				unit.GetComponent<TaskPool>().addTask(passiveBuffTask);
			}
			unit.GetComponent<AnimationPlayer>().play(UnitAnimName.IDLE, true);
		}

		yield return null;
	}
	
	protected void parseData() {
		string[] paramList;
		
		paramList = PriritraUtility.splitParam(this.m_processData.varList[0]);
		// Needs at least four entries; e.g. HP base 50 and growth 5 at level 2 give 0.5 + 0.1 =
		// 0.6.
		if (paramList != null && paramList.Length == 2)
			this.m_hpPercent = float.Parse(paramList[0]) / 100f + float.Parse(paramList[1]) * this.m_skillLevel / 100f;
		
		// A failed parse sets the ID to 0, which selects the in-place revive.
		int.TryParse(this.m_processData.varList[2], out this.m_reviveUnitID);
			
		paramList = PriritraUtility.splitParam(this.m_processData.varList[3]);
		if (paramList != null && paramList.Length == 2)
			this.m_chance = float.Parse(paramList[0]) / 100f + float.Parse(paramList[1]) * this.m_skillLevel / 100f;
	}
	#endregion
}

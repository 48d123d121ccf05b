/*
 * Moves the battle to the next stage. onEnterFlow loads the opponents for the current stage index
 * while the terrain moves to the next checkpoint, then applies opponent passive buffs, and
 * onExitFlow hands control to a new combat flow state task. Pause and UnPause also pause or resume
 * every non-null unit alongside the base state.
 */
using UnityEngine;
using System.Collections;
using EvbeDor;

public class GoToNextStageStateTask : StateTask
{
	public GoToNextStageStateTask(GameObject battleManager) : base(battleManager)
	{
		addTask(onEnterFlow());
	}
	
	public override void Pause()
	{
		base.Pause();
		foreach (GameObject unit in m_unitHandler.allUnitsList)
		{
			// Entries can be null, so each is checked before its BattleUnitControl is used.
			if (unit != null)
			{
				unit.GetComponent<BattleUnitControl>().pause();
			}
		}
	}
	
	public override void UnPause()
	{
		base.UnPause();
		foreach (GameObject unit in m_unitHandler.allUnitsList)
		{
			if (unit != null)
			{
				unit.GetComponent<BattleUnitControl>().unPause();
			}
		}
	}
	
	protected IEnumerator onEnterFlow()
	{
		D.Warn("[INFO]GoToNextStageStateTask->onEnterFlow: on enter task");
		
		// Play BGM
		if (isFinalBoss())
		{
			Service.Get<PriritraSoundService>().playBattleBGM(m_stageHandler.bossBGM);
		}
		
		SeriesTasks opponentTask = new SeriesTasks(m_monoClass);
		opponentTask.addTask(m_unitHandler.loadOpponentFlow(m_stageHandler.currentStageIndex));

		// start moving all target objects to the next checkpoint
		ParallelTasks mainTask = new ParallelTasks(m_monoClass);
		mainTask.addTask(opponentTask);
		mainTask.addTask(m_terrainHandler.generateMoveToNextTask());
		
		addTask(mainTask);
		addTask(m_unitHandler.applyPassiveBuffFlow(UNIT_SIDE.OPPONENT));
		addTask(onExitFlow());
		yield return null;
	}
	
	protected IEnumerator onExitFlow()
	{
		yield return null;
		
		D.Warn("[INFO]GoToNextStageStateTask->onExitFlow: on enter task");
		
		m_battleControl.battleTask.addTask (new PVECombatFlowStateTask(m_battleManager));
	}
	
	// ----------------------------------------------------------------
	// helper functions
	// ----------------------------------------------------------------
	
	protected bool isFinalBoss()
	{
		return m_stageHandler.getCurrentStageData().m_stageType == StageType.FINAL_BOSS;
	}
}

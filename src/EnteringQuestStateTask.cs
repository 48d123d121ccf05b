/*
 * Runs the opening of a quest battle as a chain of coroutine steps. onEnterFlow starts music and
 * terrain, then adds player loading followed by postPlayerLoadingFlow. That step groups player
 * movement, UI setup and first-opponent loading, then adds passive buffs for both sides and
 * onExitFlow. onExitFlow resets player statistics and hands control to the tutorial boss fight
 * while the tutorial is at checkpoint 1, or to the regular combat flow otherwise.
 */
using UnityEngine;
using System.Collections;
using EvbeDor;

public class EnteringQuestStateTask : StateTask
{
	protected bool m_proceedToNext;

	public EnteringQuestStateTask(GameObject battleManager) : base(battleManager)
	{
		m_proceedToNext = false;
		// Only the first step is added here; each later step is added from inside the flow before
		// it.
		addTask(onEnterFlow());
	}
	
	protected IEnumerator onEnterFlow()
	{
		D.Warn("[INFO]EnteringQuestStateTask->onEnterFlow: on enter task");
		
		// Play BGM
		Service.Get<PriritraSoundService>().playBattleBGM(m_stageHandler.stageBGM);
		
		// Index 0 is the starting node; the first opponent is likewise loaded with index 0 in
		// postPlayerLoadingFlow.
		int startNode = 0;
		
		// start creating/sliding terrains
		m_terrainHandler.initTerrains(startNode);
		yield return null;
		
		// play the BGM again because TWStage will separate BGM and SFX, which will cause
		// temporary silence
		Service.Get<PriritraSoundService>().playBattleBGM(m_stageHandler.stageBGM);
		
		// player character is loaded here
		addTask(m_unitHandler.loadPlayerFlow());
		
		// the tasks that will do after loading player's character
		addTask(postPlayerLoadingFlow());

		yield return null;
	}

	protected IEnumerator postPlayerLoadingFlow()
	{
		// Movement with its ON_ENTER_QUEST effects, UI setup and opponent loading are grouped
		// together; passive buffs and onExitFlow are added only after this group.
		ParallelTasks postPlayerLoadingTask = new ParallelTasks(m_monoClass);

		SeriesTasks playerMovementTask = new SeriesTasks(m_monoClass);
		playerMovementTask.addTask(m_terrainHandler.generateMoveToNextTask());
		playerMovementTask.addTask(m_unitHandler.triggerOverTimeEffectFlow(Trigger_Point.ON_ENTER_QUEST));

		SeriesTasks opponentLoadingTask = new SeriesTasks(m_monoClass);
		opponentLoadingTask.addTask(m_unitHandler.loadOpponentFlow(0));

		postPlayerLoadingTask.addTask(playerMovementTask);
		postPlayerLoadingTask.addTask(initUIFlow());
		postPlayerLoadingTask.addTask(opponentLoadingTask);

		addTask(postPlayerLoadingTask);

		// apply passive buff
		ParallelTasks passiveBuffTask = new ParallelTasks(m_monoClass);
		passiveBuffTask.addTask(m_unitHandler.applyPassiveBuffFlow(UNIT_SIDE.PLAYER));
		passiveBuffTask.addTask(m_unitHandler.applyPassiveBuffFlow(UNIT_SIDE.OPPONENT));
		addTask(passiveBuffTask);

		addTask(onExitFlow());
		yield return null;
	}

	protected IEnumerator initUIFlow()
	{
		// Same test as in onExitFlow; the null check keeps GetId from being called on a missing
		// checkpoint.
		if (!Service.Get<TutorialService>().isTutorialCompleted && Service.Get<TutorialService>().getCurrTutoCP != null && Service.Get<TutorialService>().getCurrTutoCP.GetId() == 1)
		{
			//tutorial mode only. to ease user to enable auto battle
			Service.Get<BattleService>().battleUI.initBattleUI (m_unitHandler.playerUnitsMap, true, true);			
		}
		else
		{
			// Stays true when there is no battle data.
			bool isStageCleared = true;
			if (GameUtility.GetGamePlayer().GetBattleData() != null)
			{
				// This is for boss!
				isStageCleared = GameUtility.GetGamePlayer().GetBattleData().IsCleared();
			}
			Service.Get<BattleService>().battleUI.initBattleUI (m_unitHandler.playerUnitsMap, false, isStageCleared);
		}

		yield return null;
	}

	protected IEnumerator onExitFlow()
	{
		// Waits one frame before recording statistics and adding the next state.
		yield return null;
		
		D.Warn("[INFO]EnteringQuestStateTask->onExitFlow: on exit task");
		
		// record player units' current hp
		m_battleManager.GetComponent<PlayerStatisticData>().init();
		// Each player unit gets an entry with zero damage right after init.
		foreach (GameObject unit in m_unitHandler.getUnitList(UNIT_SIDE.PLAYER))
		{
			m_battleManager.GetComponent<PlayerStatisticData>().addDamageMade(unit, 0);
		}
		
		if (!Service.Get<TutorialService>().isTutorialCompleted && Service.Get<TutorialService>().getCurrTutoCP != null && Service.Get<TutorialService>().getCurrTutoCP.GetId() == 1)
		{
			// go to tutorial quest
			m_battleControl.battleTask.addTask (new TutorialBossFightFlowStateTask(m_battleManager));
		}
		else
		{
			// go to fighting
			m_battleControl.battleTask.addTask (new PVECombatFlowStateTask(m_battleManager));
		}
	}
	
	protected IEnumerator waitForUserInputFlow()
	{
		Service.Get<BattleService>().battleUI.onBattleStart();
		
		while (!m_proceedToNext && !m_battleManager.GetComponent<PVEAutoBattleHandler>().enabled)
		{
			yield return null;
		}
		
		//must reset
		Service.Get<BattleService>().battleUI.enableProceedButton(false);
	}
	
	// Callback
	public override void onProceedButtonClicked()
	{
		m_proceedToNext = true;
	}
}

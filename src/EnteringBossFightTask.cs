/*
 * Sets up the boss-fight scene and hands control to the tutorial boss-fight state. It first builds
 * terrain 0, then loads player and opponent units in parallel. After loading, it puts players in
 * idle, queues the terrain move-in, initialises statistics and the battle UI, and releases battle
 * assets. The exit step is queued after the move-in, so the next state starts only after it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EvbeDor;

public class EnteringBossFightTask : StateTask
{
    public EnteringBossFightTask(GameObject battleManager) : base(battleManager)
    {
        this.addTask(this.onEnterFlow());
    }

    protected IEnumerator onEnterFlow()
    {
        D.Warn("[INFO]EnteringBossFightTask->onEnterFlow: on enter task");
        this.m_terrainHandler.initTerrains(0);
        // This yield gives one frame between terrain setup and queuing the unit loads.
        yield return null;
        ParallelTasks unitLoadingTask = new ParallelTasks(this.m_monoClass);
        unitLoadingTask.addTask(this.m_unitHandler.loadPlayerFlow());
        unitLoadingTask.addTask(this.m_unitHandler.loadOpponentFlow(0));
        this.addTask(unitLoadingTask);
        // Queued after the parallel load, so post-load work sees the filled playerUnitsList and
        // playerUnitsMap.
        this.addTask(this.postUnitLoadingFlow());
        yield return null;
    }

    protected IEnumerator postUnitLoadingFlow()
    {
        // This waits one frame after loading before touching the loaded units.
        yield return null;
        foreach (GameObject player in this.m_unitHandler.playerUnitsList)
        {
            player.GetComponent<AnimationPlayer>().play(UnitAnimName.IDLE, true);
        }
        this.addTask(this.m_terrainHandler.generateMoveInTask());
        this.addTask(this.onExitFlow());
        this.m_battleManager.GetComponent<PlayerStatisticData>().init();
        Service.Get<BattleService>().battleUI.initBattleUI(this.m_unitHandler.playerUnitsMap, true, true);
        Service.Get<UnitAssetService>().releaseBattleAssets();
        yield return null;
    }

    protected IEnumerator onExitFlow()
    {
        D.Warn("[INFO]EnteringBossFightTask->onExitFlow: on exit task");
        // The next state goes onto BattleControl's battleTask rather than into this task's own
        // chain.
        this.m_battleControl.battleTask.addTask(new TutorialBossFightFlowStateTask(this.m_battleManager));
        yield return null;
    }
}

/*
 * Rebuilds a PVE quest battle from saved resume data and then hands control to the normal PVE
 * combat flow. On entry it plays the music, places the terrain at the saved wave and loads two
 * groups at once: the player units, then their saved HP and MP, then the battle UI, in one group,
 * and the wave's opponents in the other. After loading it sets each player's pose, queues the
 * quest-entry effects and the exit step, and resets statistics. The exit step queues a
 * PVECombatFlowStateTask onto the battle task.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EvbeDor;

public class ResumeQuestStateTask : StateTask
{
    /// <summary>
    /// The saved wave number and per-slot unit HP and MP; this state is needed by every step of the
    /// rebuild.
    /// </summary>
    protected BattleResumeData m_resumeData;

    public ResumeQuestStateTask(GameObject battleManager, BattleResumeData resumeData):base(battleManager)
    {
        m_resumeData = resumeData;
        addTask(onEnterFlow());
    }

    protected IEnumerator onEnterFlow()
    {
        D.Warn("[INFO]ResumeQuestStateTask->onEnterFlow: on enter task");
        // Final boss stages get the boss music, and every other stage gets the stage music.
        if (m_stageHandler.getCurrentStageData().m_stageType == StageType.FINAL_BOSS)
        {
            Service.Get<PriritraSoundService>().playBattleBGM(m_stageHandler.bossBGM);
        }
        else
        {
            Service.Get<PriritraSoundService>().playBattleBGM(m_stageHandler.stageBGM);
        }

        int startNode = GameUtility.GetGamePlayer().GetBattleData().GetLevelStats().StartNode;
        // A negative saved start node is clamped to 0 before the offset is added.
        if (startNode < 0)
        {
            startNode = 0;
        }

        // The terrain starts one node past the level's start plus one node per cleared wave; for
        // example, StartNode 4 and wave 2 give node 7.
        startNode = startNode + 1 + m_resumeData.currentWave;
        m_stageHandler.currentStageIndex = m_resumeData.currentWave;


        m_terrainHandler.initTerrains(startNode);

        yield return null;
        ParallelTasks unitLoadingTask = new ParallelTasks(m_monoClass);
        // Player units must exist before resume values are applied and before the UI binds to
        // them, so these steps run in series, while the opponents load alongside.
        SeriesTasks playerLoadingTask = new SeriesTasks(m_monoClass);
        playerLoadingTask.addTask(m_unitHandler.loadPlayerFlow());
        if (m_resumeData != null)
        {
            playerLoadingTask.addTask(resumePlayerUnitFlow());
        }

        playerLoadingTask.addTask(initUIFlow());
        unitLoadingTask.addTask(playerLoadingTask);
        unitLoadingTask.addTask(m_unitHandler.loadOpponentFlow(m_resumeData.currentWave));
        addTask(unitLoadingTask);
        addTask(postUnitLoadingFlow());
        
        yield return null;
    }

    protected IEnumerator resumePlayerUnitFlow()
    {
        // The resume list and playerUnitsMap are both indexed by formation slot, so slot i's saved
        // values go to the unit in slot i, and empty slots are skipped.
        for (int i = 0; i < BattleUnitHandler.FORMATION_SIZE; ++i)
        {
            if (!m_resumeData.unitResumeDataList[i].isEmpty)
            {
                GameObject playerUnit = m_unitHandler.playerUnitsMap[i];
                BattleUnitData playerData = playerUnit.GetComponent<BattleUnitData>();
                UnitResumeData unitResumeData = m_resumeData.unitResumeDataList[i];
                playerData.setHP(unitResumeData.currentHP);
                playerData.setMP(unitResumeData.currentMP);
                if (!unitResumeData.hasReviveEffect)
                {
                    //no revive effect
                }
            }
        }
        yield return null;
    }

    protected IEnumerator initUIFlow()
    {
        // The second initBattleUI flag is true only during the first tutorial checkpoint, which
        // means tutorial id 1 while the tutorial is not completed.
        if (!Service.Get<TutorialService>().isTutorialCompleted && Service.Get<TutorialService>().getCurrTutoCP.GetId() == 1) {
            Service.Get<BattleService>().battleUI.initBattleUI(m_unitHandler.playerUnitsMap, true, true);
        }
        else
        {
            Service.Get<BattleService>().battleUI.initBattleUI(m_unitHandler.playerUnitsMap, false, true);
        }
        yield return null;
    }

    protected IEnumerator postUnitLoadingFlow()
    {
        // Waits a frame so the freshly loaded units exist before they are positioned and animated.
        yield return null;
        m_terrainHandler.updateOpponentResumePosition();
        foreach (GameObject player in m_unitHandler.playerUnitsList)
        {
            BattleUnitData playerData = player.GetComponent<BattleUnitData>();
            // Units saved as KOed start in the KO pose rather than idling.
            if (playerData.isKOed)
            {
                player.GetComponent<AnimationPlayer>().initWithKO();
            }
            else
            {
                player.GetComponent<AnimationPlayer>().play(UnitAnimName.IDLE, true);
            }
        }
        addTask(m_unitHandler.triggerOverTimeEffectFlow(Trigger_Point.ON_ENTER_QUEST));
        // Queued after the quest-entry effects, so the PVE flow starts only once those effects
        // have been queued ahead of it.
        addTask(onExitFlow());
        m_battleManager.GetComponent<PlayerStatisticData>().init();
        yield return null;
    }

    protected IEnumerator onExitFlow()
    {
        D.Warn("[INFO]ResumeQuestStateTask->onExitFlow: on exit task");
        // Hands the battle over to a new PVE combat flow queued on the shared battle task.
        m_battleControl.battleTask.addTask(new PVECombatFlowStateTask(m_battleManager));

        yield return null;
    }
}

/*
 * Runs one PVE battle as a chain of coroutine steps, where each step reads the battle state and
 * adds the next steps with addTask instead of looping. onEnterFlow resets per-battle unit state
 * and starts findNextActionFlow. That step either runs the pending player action task (heroic
 * rushes, combos, passive and epic-death skills) or takes the next unit from the turn order. After
 * each action, stateCheckFlow either goes back to the loop or, once a whole side is KO, hands over
 * to the defeat or victory branch. The player input callbacks share m_comboUnitList and
 * m_playerActionTask with the flow, so whatever they queue runs at the next findNextActionFlow.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EvbeDor;

public class PVECombatFlowStateTask : StateTask {
    /// <summary>
    /// Holds player-triggered actions. The handlers create it lazily when it is null, and
    /// findNextActionFlow runs it before the turn order whenever it is not empty.
    /// </summary>
    protected PlayerActionTask 		m_playerActionTask;
    /// <summary>
    /// Avatars tapped so far toward a combo, in tap order. It stays null until the first tap and is
    /// cleared when a combo forms, is cancelled or the stage changes.
    /// </summary>
    protected List<GameObject> 		m_comboUnitList;
    /// <summary>
    /// Units still to act in the current turn, with index 0 acting next. A null or empty list makes
    /// findNextActionFlow start a new turn.
    /// </summary>
    protected List<GameObject> 		m_allUnitsList;
    /// <summary>
    /// Set by onProceedButtonClicked and polled every frame by goToNextStageFlow.
    /// </summary>
    protected bool 					m_proceedToNext;

    public PVECombatFlowStateTask(GameObject battleManager) : base(battleManager) {
        m_proceedToNext = false;
        // Only onEnterFlow is queued at construction; every later step is added by the step before
        // it.
        addTask(onEnterFlow());
    }

    protected IEnumerator onEnterFlow() {
        D.Warn("[INFO]ComBatFlowStateTask->onEnterFlow: on enter task");

        // Generate a new list that doesn't contain the KO units
        List <GameObject> alivePlayerUnitList = m_unitHandler.getUnitList(UNIT_SIDE.PLAYER);
        // This filtered list is used only to pass the surviving units to onEnterBattleFlow.
        alivePlayerUnitList.RemoveAll(unit => unit.GetComponent<BattleUnitControl>().isKO());
        // Covers every player unit, KO or not. It clears the heroic rush flag so onTryHeroicRush
        // can fire again this battle, resets AI conditions and moves KO units to their stop
        // position on the current terrain.
        foreach (GameObject player in m_unitHandler.playerUnitsList) {
            PlayerUnitData unitData = player.GetComponent<PlayerUnitData>();
            unitData.increaseMP(0, 0);
            unitData.isHeroicRushTriggered = false;
            if( unitData.AIList != null )
                foreach(UnitAI ai in unitData.AIList)
                {
                    ai.resetConditions();
                }

            if (unitData.isKOed) {
                player.transform.position = m_terrainHandler.getCurrentUnitStopPos(player);
            }
        }

        m_unitHandler.triggerOverTimeEffect(Trigger_Point.ON_ENTER_BATTLE);
        m_battleControl.resetSkillCastedList();
        addTask(Service.Get<BattleService>().battleUI.updateWaveInfoFlow());
        addTask(Service.Get<BattleService>().battleUI.onEnterBattleFlow(alivePlayerUnitList));
        // A fresh PlayerActionTask drops actions left over from an earlier stage. The tutorial
        // task is added to it so that it runs through findNextActionFlow before the first unit
        // acts.
        m_playerActionTask = new PlayerActionTask(m_battleManager);

        // Add tutorial task for the 1st battle
        if (Service.Get<TutorialService>().IsIncarnam_1_Battle_TutorialStage()) {
            Task tutorialTask = Service.Get<TutorialService>().getCurrentTask();
            m_playerActionTask.addTask(tutorialTask);
        }

        // Add wave start skills
        initWaveStartSkills();
        // The action loop is added after both battle UI flows, so it starts once they have been
        // added ahead of it.
        addTask(findNextActionFlow());
        PVEAutoBattleHandler autoBattleHandler = m_battleManager.GetComponent<PVEAutoBattleHandler>();
        // In auto battle a heroic rush is attempted right at battle entry.
        if (autoBattleHandler.enabled) {
            autoBattleHandler.tryTriggerHeroicRush();
        }
        yield return null;
    }

    protected IEnumerator onExitFlow() {
        D.Warn("[INFO]ComBatFlowStateTask->onExitFlow: on exit task");
        yield return null;
    }

    protected IEnumerator findNextActionFlow() {
        // The player action task has priority. While it holds tasks it runs as one step, followed
        // by the move-back wait and the state check, and the turn order is left untouched.
        if (m_playerActionTask != null && !m_playerActionTask.isEmpty) {
            addTask(m_playerActionTask);
            addTask(waitForAllUnitMoveBackFinishFlow());
            addTask(stateCheckFlow());
        }
        else {
            Service.Get<BattleService>().battleUI.showUI();
            // A null or empty list means the turn is over and the turn counter goes up. Only when
            // the new value is above 1, meaning an earlier turn exists to close, do END_TURN
            // effects and per-unit status updates run before the next turn is built.
            if (m_allUnitsList == null || m_allUnitsList.Count <= 0) {
                m_battleControl.turn++;
                if (m_battleControl.turn > 1) {
                    addTask(waitForAllUnitMoveBackFinishFlow());
                    addTask(m_unitHandler.triggerOverTimeEffectFlow(Trigger_Point.END_TURN));

                    // The status updates of all units run side by side inside one ParallelTasks,
                    // added as a single step.
                    ParallelTasks updateTurnTask = new ParallelTasks(m_monoClass);
                    foreach (GameObject unit in m_unitHandler.allUnitsList) {
                        BattleUnitData unitData = unit.GetComponent<BattleUnitData>();
                        updateTurnTask.addTask(unitData.updateUnitStatusOverTimesFlow());
                    }
                    addTask(updateTurnTask);
                }
                // The new turn order is built first, then each unit in it builds its action list
                // for the current turn number.
                m_allUnitsList = m_battleControl.generateUnitForOneTurn();
                foreach (GameObject unit in m_allUnitsList) {
                    unit.GetComponent<BattleUnitControl>().generateActionListForOneTurn( m_battleControl.turn );
                }
            }

            // The front unit is taken and removed, so each unit in the list acts once per turn.
            // When the list runs empty, the next call starts a new turn.
            GameObject actionUnit = m_allUnitsList[0];
            BattleUnitControl actionUnitControl = actionUnit.GetComponent<BattleUnitControl>();
            BattleUnitData actionUnitData = actionUnit.GetComponent<BattleUnitData>();

            m_allUnitsList.Remove(actionUnit);
            addTask(actionUnitControl.getAction());
            addTask(waitForAllUnitMoveBackFinishFlow());
            addTask(stateCheckFlow());
        }
        yield return null;
    }

    /// <summary>
    /// Waits for units to move back only when a whole side is KO; otherwise it ends at once.
    /// </summary>
    protected IEnumerator waitForAllUnitMoveBackFinishFlow() {
        // Wait for defeated units OR all units to move back
        if (m_unitHandler.areAllUnitsInKOState(UNIT_SIDE.PLAYER) || m_unitHandler.areAllUnitsInKOState(UNIT_SIDE.OPPONENT)) {
            addTask(m_unitHandler.waitForAllUnitsMoveBackFinishTask());
            yield return null;
        }
        yield break;
    }

    /// <summary>
    /// Uses the same KO test as stateCheckFlow but waits for every unit to finish before branching.
    /// The player side is tested first, so if both sides are KO the defeat path is taken.
    /// </summary>
    protected IEnumerator waitForAllUnitFinishFlow() {
        // Wait for defeated units OR all units to move back
        if (m_unitHandler.areAllUnitsInKOState(UNIT_SIDE.PLAYER)) {
            addTask(m_unitHandler.waitForAllUnitsFinishedTask());
            addTask(onAllPlayerKOFlow());
            yield return null;
        }
        else if (m_unitHandler.areAllUnitsInKOState(UNIT_SIDE.OPPONENT)) {
            addTask(m_unitHandler.waitForAllUnitsFinishedTask());
            addTask(onAllOpponentKOCheckFlow());
            yield return null;
        }
        yield break;
    }

    protected IEnumerator onAllPlayerKOFlow() {
        // Checks again after the wait. If some player unit is no longer KO, control returns to the
        // action loop; otherwise the retry menu opens and the player action task is replaced,
        // dropping anything queued.
        if (m_unitHandler.areAllUnitsInKOState(UNIT_SIDE.PLAYER)) {
            Service.Get<BattleService>().battleUI.showUI();
            Service.Get<PopupService>().ShowBattleRetryMenuLayer();
            m_playerActionTask = new PlayerActionTask(m_battleManager);
        }
        else {
            addTask(findNextActionFlow());
        }
        yield return null;
    }

    protected IEnumerator onAllOpponentKOCheckFlow() {
        // Checked again after the wait; if any opponent is no longer KO, the action loop resumes.
        if (m_unitHandler.areAllUnitsInKOState(UNIT_SIDE.OPPONENT) == true) {
            StageData nextStageData = m_stageHandler.getNextStageData();
            Service.Get<BattleService>().battleUI.showUI();

            // Null next stage data means no stage is left. The quest ends: time scale goes back to
            // 1, the asset service is told the battle was left, treasure collection is added, then
            // the celebration, then battleCompletedFlow.
            if (nextStageData == null) {
                D.Warn("Quest Cleared");
                Service.Get<BattleService>().battleUI.showUI();
                Service.Get<BattleService>().battleUI.onExitBattle(m_comboUnitList, true);
                Time.timeScale = 1;

                Service.Get<PVEAssetLoadingService>().onPlayerQuitBattle(true);
                addTask(m_battleManager.GetComponent<TreasureBoxHandler>().generateTreasureBoxCollectionTask());

                ParallelTasks preBattleCompleteTask = new ParallelTasks(m_monoClass);
                LinkListTask celebrationTask = new LinkListTask(m_monoClass);
                // The LinkListTask is handed to its own flow so celebrationFlow can append its
                // zoom, animations and delay to that same chain.
                celebrationTask.addTask(celebrationFlow(celebrationTask));
                preBattleCompleteTask.addTask(celebrationTask);

                addTask(preBattleCompleteTask);
                addTask(battleCompletedFlow());
            }
            else {
                if (Service.Get<TutorialService>().IsIncarnam_1_Battle_TutorialStage()) {
                    addTask(Service.Get<TutorialService>().getCurrentTask());
                }

                // When more stages remain, players first gain HP and MP. Then status removal,
                // opponent removal and the next-stage wait run in parallel.
                addTask(m_battleControl.hpMpGainOnBattleEndFlow(UNIT_SIDE.PLAYER));

                ParallelTasks parallelTask = new ParallelTasks(m_battleControl);
                parallelTask.addTask(m_battleControl.removeStatusOverTimeFlow(UNIT_SIDE.PLAYER));
                parallelTask.addTask(m_unitHandler.removeAllUnitTask(UNIT_SIDE.OPPONENT));
                parallelTask.addTask(goToNextStageFlow(nextStageData));
                addTask(parallelTask);
                // The stage index moves on here, before the parallel task is run. The shop peddler
                // is despawned only when the index reaches 1.
                m_stageHandler.increaseStageIndex();
                if (m_stageHandler.currentStageIndex == 1) {
                    m_battleManager.GetComponent<ShopPeddlerHandler>().despawnShopPeddler();
                }
            }
        }
        else {
            addTask(findNextActionFlow());
        }
        yield return null;
    }

    protected IEnumerator stateCheckFlow() {
        // Even with one side fully KO, queued player actions (such as passive or epic-death skills
        // added to the head) still run through findNextActionFlow before the end is handled.
        if (m_unitHandler.areAllUnitsInKOState(UNIT_SIDE.PLAYER) || m_unitHandler.areAllUnitsInKOState(UNIT_SIDE.OPPONENT)) {
            if (m_playerActionTask.isEmpty) {
                addTask(waitForAllUnitFinishFlow());
            }
            else {
                addTask(findNextActionFlow());
            }
        }
        else {
            addTask(findNextActionFlow());
        }
        yield return null;
    }

    protected IEnumerator goToNextStageFlow(StageData nextStageData) {
        D.Warn("===== go to next stage=====");

        (m_battleControl as PVEControl).formedComboList.Clear();

        Service.Get<BattleService>().battleUI.showUI();
        Service.Get<BattleService>().battleUI.onExitBattle(m_comboUnitList, false);
        if (m_comboUnitList != null) {
            m_comboUnitList.Clear();
        }

        // Polls once per frame until the proceed button is pressed or auto battle is enabled;
        // turning auto on during the wait also ends it.
        while (m_proceedToNext == false
            && ((m_battleManager.GetComponent<PVEAutoBattleHandler>().enabled) == false)) {
            yield return null;
        }

        Service.Get<BattleService>().battleUI.enableProceedButton(false);
        // The next-stage work goes onto battleControl.battleTask rather than this task's own
        // chain, with treasure collection added before GoToNextStageStateTask.
        m_battleControl.battleTask.addTask(m_battleManager.GetComponent<TreasureBoxHandler>().generateTreasureBoxCollectionTask());
        m_battleControl.battleTask.addTask(new GoToNextStageStateTask(m_battleManager));
        yield return null;
    }

    protected IEnumerator celebrationFlow(LinkListTask parent) {
        Service.Get<PriritraSoundService>().playUISound("COMBAT_VICTORY", SoundOpt.None);
        GameObject dynamicCamera = m_battleManager.GetComponent<CameraHandler>().staticCamera.gameObject;
        // The zoom target is the centre of the surviving players, projected through the battle
        // camera and raised by half the height of the first survivor.
        List <GameObject> alivePlayerList = m_unitHandler.playerUnitsList.FindAll(unit => unit.GetComponent<BattleUnitData>().isKOed == false);
        Vector3 zoomPos = PriritraUtility.calculateAOEActionPos(alivePlayerList);
        zoomPos = PriritraUtility.calculatePosIn2D(Service.Get<BattleService>().battleCamera, zoomPos, Vector3.up * alivePlayerList[0].GetComponent<BattleUnitView>().getSize().y / 2.0f);
        // The zoom, the looped special animations of every survivor and a 1.5 delay are added to
        // the parent chain in that order.
        parent.addTask(new CameraZoomTask(dynamicCamera, zoomPos, 7.0f, 0.0f, 0.5f));

        ParallelTasks animationTask = new ParallelTasks(m_monoClass);
        foreach (GameObject unit in alivePlayerList) {
            AnimationPlayer unitPlayer = unit.GetComponent<AnimationPlayer>();
            animationTask.addTask(unitPlayer.startLoopSpecialAnimationFlow());
        }
        parent.addTask(animationTask);
        parent.addTask(new DelayTask( 1.5f ));
        yield return null;
    }

    /// <summary>
    /// Pause, UnPause and setSpeed each call the base first, then forward to every unit in the
    /// list, skipping null entries.
    /// </summary>
    public override void Pause() {
        base.Pause();

        foreach (GameObject unit in m_unitHandler.allUnitsList) {
            if (unit != null) {
                unit.GetComponent<BattleUnitControl>().pause();
            }
        }
    }

    public override void UnPause() {
        base.UnPause();

        foreach (GameObject unit in m_unitHandler.allUnitsList) {
            if (unit != null) {
                unit.GetComponent<BattleUnitControl>().unPause();
            }
        }
    }

    public override void setSpeed(float targetSpeed) {
        base.setSpeed(targetSpeed);

        foreach (GameObject unit in m_unitHandler.allUnitsList) {
            if (unit != null) {
                unit.GetComponent<BattleUnitControl>().setSpeed(targetSpeed);
            }
        }
    }

    public override void onAutoButtonClicked() {
        D.Warn("===========on auto button clicked==========");
    }

    public override void onPlayerKO(GameObject playerUnit) {
        // cancel the combo if the player unit is killed and the playerUnit is in the combo list
        if (m_comboUnitList != null) {
            // The selection is dropped when the KO unit was part of it, or when the remaining
            // eligible players can no longer form any combo.
            if (m_comboUnitList.Contains(playerUnit) == true || hasAtLeastTwoSameElement(m_unitHandler.playerUnitsList) == false) {
                foreach (GameObject unit in m_comboUnitList) {
                    // The KO unit itself is skipped. Other members keep their selected avatar only
                    // while a heroic rush of theirs is underway.
                    if (unit != playerUnit) {
                        BattleUnitData unitData = unit.GetComponent<BattleUnitData>();
                        // If unit is currently casting heroic rush, action UI has been initialized, don't unselect
                        if (unitData.isHeroicRushTriggered == false) {
                            Service.Get<BattleService>().battleUI.unSelectPlayerAvatar(unitData.formationIndex);
                        }
                    }
                }
                m_comboUnitList.Clear();
            }
        }
    }

    public override void onProceedButtonClicked() {
        m_proceedToNext = true;
    }

    public override void onPlayerAvatarPushed(GameObject playerUnit) {
        // The list is created on the first tap. Clearing it elsewhere keeps the instance.
        if (m_comboUnitList == null) {
            m_comboUnitList = new List<GameObject>();
        }

        // If fewer than three eligible players exist, or none of them share an element, the tap is
        // reported as a void click and ignored.
        if (hasAtLeastTwoSameElement(m_unitHandler.playerUnitsList) == false) {
            Service.Get<BattleService>().battleUI.onVoidClick(playerUnit.GetComponent<BattleUnitData>().formationIndex);
            return;
        }

        BattleUnitData unitData = playerUnit.GetComponent<BattleUnitData>();
        // When the avatar cannot be cancelled, the tap counts as a new selection. Stunned or
        // silenced units, and units already in a formed combo, are ignored.
        if (Service.Get<BattleService>().battleUI.canCancelSelectedAvatar(unitData.formationIndex) == false) {
            if (unitData.isStunned || unitData.isSilenced) {
                return;
            }

            PVEControl pveControl = (m_battleControl as PVEControl);
            bool inOneCombo = false;
            if (pveControl != null && pveControl.formedComboList != null && pveControl.formedComboList.Count > 0) {
                foreach (OneComboTask oneCombo in pveControl.formedComboList) {
                    if (oneCombo.actionUnitList.Contains(playerUnit)) {
                        inOneCombo = true;
                        break;
                    }
                }
            }

            if (inOneCombo) {
                return;
            }

            m_comboUnitList.Add(playerUnit);
        }
        else {
            // Otherwise the tap deselects: the unit leaves the list and the UI is told to cancel
            // it.
            if (m_comboUnitList.Contains(playerUnit) == true) {
                m_comboUnitList.Remove(playerUnit);
                List <GameObject> toCancelUnitClickedList = new List<GameObject>();
                toCancelUnitClickedList.Add(playerUnit);
                Service.Get<BattleService>().battleUI.onCancelCombo(toCancelUnitClickedList);
            }
        }
        // Runs after both adding and removing, so the UI and sound follow every change.
        updateComboInfo();
    }

    public override void onTryHeroicRush(GameObject playerUnit) {
        BattleUnitData unitData = playerUnit.GetComponent<BattleUnitData>();
        // Requires full MP (MPPercent at least 1.0), a unit that is not KO, stunned or silenced,
        // and no heroic rush yet this battle; onEnterFlow clears that last flag.
        if (unitData.isKOed == false
            && unitData.isStunned == false
            && unitData.isSilenced == false
            && unitData.isHeroicRushTriggered == false
            && unitData.MPPercent >= 1.0f) {
            onPlayerHeroicRushTriggered(playerUnit);
        }
    }

    public override void onPlayerHeroicRushTriggered(GameObject playerUnit) {
        if (m_playerActionTask == null) {
            m_playerActionTask = new PlayerActionTask(m_battleManager);
        }

        // The flag is set when the rush is queued, which blocks a second rush from the same unit.
        // The rush goes to the end of the player action task.
        playerUnit.GetComponent<BattleUnitData>().isHeroicRushTriggered = true;
        TriggeredSkillTask heroicRushTask = new TriggeredSkillTask( m_battleManager, playerUnit );
        m_playerActionTask.addTask(heroicRushTask);

        if (Service.Get<BattleService>().battleUI != null) {
            Service.Get<BattleService>().battleUI.onHeroicRushQueued(playerUnit);
        }
    }

    public override void onPassiveSkillTriggered( Task passiveSkillTask ) {
        if (m_playerActionTask == null) {
            m_playerActionTask = new PlayerActionTask(m_battleManager);
        }
        // Passive skills go to the head of the task, so they run before any heroic rushes or
        // combos already queued.
        m_playerActionTask.addTaskToHead( passiveSkillTask );
    }

    public override void onEpicDeathTriggered( Task epicDeathTask ) {
        if (m_playerActionTask == null) {
            m_playerActionTask = new PlayerActionTask(m_battleManager);
        }
        // Epic deaths also go to the head, ahead of queued player actions.
        m_playerActionTask.addTaskToHead( epicDeathTask );
    }

    /// <summary>
    /// Unselects every selected avatar. The cancel sound and indicator clear happen only if the
    /// list had members, and the list is emptied in every case.
    /// </summary>
    protected void cancelCombo() {
        if (m_comboUnitList == null) {
            return;
        }

        bool canceledCombo = false;
        foreach (GameObject unit in m_comboUnitList) {
            BattleUnitData unitData = unit.GetComponent<BattleUnitData>();
            Service.Get<BattleService>().battleUI.unSelectPlayerAvatar(unitData.formationIndex);
            canceledCombo = true;
        }

        if (canceledCombo) {
            Service.Get<PriritraSoundService>().playUISound("Neg_Combo_SFX", SoundOpt.None);
            Service.Get<BattleService>().battleUI.clearComboIndicator();
        }

        m_comboUnitList.Clear();
    }

    protected void updateComboInfo() {
        bool comboCasted = false;

        if (m_comboUnitList == null || m_comboUnitList.Count == 0) {
            return;
        }

        D.Warn("==========update combo info==========" + m_comboUnitList.Count);
        GameObject lastUnit = m_comboUnitList[m_comboUnitList.Count - 1];
        BattleUnitData lastUnitData = lastUnit.GetComponent<BattleUnitData>();

        // The sound name is built from the last unit's element as an integer; for element value 2
        // and a step of 1 it reads Combo_2_1.
        string comboSoundPrefix = ("Combo_" + (int)lastUnitData.elementType + "_");
        // With one or two units the avatar is marked with its position in the selection and the
        // step 1 sound plays; nothing more happens until a third unit is added.
        if (m_comboUnitList.Count <= 2) {
            Service.Get<BattleService>().battleUI.selectPlayerAvatar(lastUnitData.formationIndex, m_comboUnitList.Count);
            Service.Get<PriritraSoundService>().playUISound(comboSoundPrefix + "1", SoundOpt.None);
            return;
        }

        bool validCombo = false;
        // At this point the list holds exactly three units, because each call that reaches three
        // either forms a combo or cancels, and both clear the list. The combo is valid if any two
        // of the three share an element.
        for (int i = 0; i < 2; i++) {
            BattleUnitData firstUnitData = m_comboUnitList[i].GetComponent<BattleUnitData>();
            for (int j = i + 1; j < 3; ++j ) {
                BattleUnitData secondUnitData = m_comboUnitList[j].GetComponent<BattleUnitData>();
                if (firstUnitData.elementType == secondUnitData.elementType) {
                    validCombo = true;
                    break;
                }
            }
        }

        if (validCombo == false) {
            cancelCombo();
            return;
        }
        if (validCombo) {
            D.Warn("===========combo========");
            COMBO_BUFF_TYPE formedComboBuffType = COMBO_BUFF_TYPE.ATK_BUFF;
            BattleUnitData firstUnitData = m_comboUnitList[0].GetComponent<BattleUnitData>();
            BattleUnitData secondUnitData = m_comboUnitList[1].GetComponent<BattleUnitData>();
            BattleUnitData thirdUnitData = m_comboUnitList[2].GetComponent<BattleUnitData>();

            Service.Get<BattleService>().battleUI.selectPlayerAvatar(thirdUnitData.formationIndex, 3);
            // The buff depends on which units match. For elements A,A,A the buff is ATK; A,A,B
            // gives DEF; A,B,A gives REC; B,A,A gives DEX.
            if (firstUnitData.elementType == secondUnitData.elementType && secondUnitData.elementType == lastUnitData.elementType) {
                formedComboBuffType = COMBO_BUFF_TYPE.ATK_BUFF;
            }
            else if (firstUnitData.elementType == secondUnitData.elementType && secondUnitData.elementType != lastUnitData.elementType) {
                formedComboBuffType = COMBO_BUFF_TYPE.DEF_BUFF;
            }
            else if (firstUnitData.elementType == lastUnitData.elementType && firstUnitData.elementType != secondUnitData.elementType) {
                formedComboBuffType = COMBO_BUFF_TYPE.REC_BUFF;
            }
            else if (secondUnitData.elementType == lastUnitData.elementType && firstUnitData.elementType != secondUnitData.elementType) {
                formedComboBuffType = COMBO_BUFF_TYPE.DEX_BUFF;
            }
            D.Warn("==========PVECombatFlowStateTask comboBuff:" + formedComboBuffType);
            foreach (GameObject unit in m_unitHandler.playerUnitsList) {
                BattleUnitData unitData = unit.GetComponent<BattleUnitData>();
                if (m_comboUnitList.Contains(unit)) {
                    Service.Get<BattleService>().battleUI.onComboFormed(unitData.formationIndex);
                }
            }

            if (m_playerActionTask == null) {
                m_playerActionTask = new PlayerActionTask(m_battleManager);
            }
            // The combo joins the player action task and formedComboList. Being in formedComboList
            // makes its members ineligible in hasAtLeastTwoSameElement and in
            // onPlayerAvatarPushed.
            OneComboTask oneCombo = new OneComboTask(m_battleManager, m_comboUnitList, formedComboBuffType);
            m_playerActionTask.addTask(oneCombo);
            (m_battleControl as PVEControl).formedComboList.Add(oneCombo);
            m_comboUnitList.Clear();
            comboCasted = true;
        }

        if (comboCasted) {
            // Plays the step 3 sound for the last unit's element, for example Combo_2_3.
            Service.Get<PriritraSoundService>().playUISound(comboSoundPrefix + "3", SoundOpt.None);
        }
        else if (m_comboUnitList.Count > 0 && m_comboUnitList.Count < 3) {
            Service.Get<PriritraSoundService>().playUISound(comboSoundPrefix + m_comboUnitList.Count.ToString(), SoundOpt.None);
        }
        else {
            Service.Get<PriritraSoundService>().playUISound(Sound.ButtonClick, SoundOpt.None);
        }
    }

    protected bool hasAtLeastTwoSameElement(List<GameObject> unitList) {
        // Eligible units are those that are not KO, stunned or silenced, not on avatar cooldown
        // and not in a formed combo.
        List<GameObject> playerUnits = unitList.FindAll(unit => unit.GetComponent<BattleUnitData>().isKOed == false
                                                                && unit.GetComponent<BattleUnitData>().isStunned == false
                                                                && unit.GetComponent<BattleUnitData>().isSilenced == false
                                                                && Service.Get<BattleService>().battleUI.isUnderCooldown(unit.GetComponent<BattleUnitData>().formationIndex) == false
                                                                && (m_battleControl as PVEControl).isInFormedCombo(unit) == false);

        // A combo needs three units, so fewer than three eligible units always returns false.
        if( playerUnits.Count < 3 ) {
            return false;
        }

        bool validCombo = false;
        // Returns true as soon as any pair shares an element. For eligible elements A,B,C it
        // returns false; for A,B,A it returns true.
        for (int i = 0; i < playerUnits.Count - 1; i++) {
            BattleUnitData firstUnitData = playerUnits[i].GetComponent<BattleUnitData>();
            for (int j = i + 1; j < playerUnits.Count; ++j) {
                BattleUnitData secondUnitData = playerUnits[j].GetComponent<BattleUnitData>();
                if (firstUnitData.elementType == secondUnitData.elementType) {
                    validCombo = true;
                    break;
                }
            }
        }
        return validCombo;
    }
}

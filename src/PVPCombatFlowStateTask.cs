/*
 * Runs a PVP battle as a chain of queued coroutine tasks, where each step queues the next one.
 * Entry effects run first, then findNextActionFlow and stateCheckFlow alternate: one unit acts per
 * pass, and a new turn order is generated whenever the current turn's list is used up. Skill
 * triggers from outside feed m_unitActionTask, which runs ahead of the next unit in turn order.
 * Once either side is fully KOed, or the timer runs out, the arena result is sent to the server. A
 * successful reply returns play to the arena and shows the result, and a failed one offers a
 * retry.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EvbeDor;
using JsonFx.Json;
using UnityExtensions;

public class PVPCombatFlowStateTask : StateTask
{
    /// <summary>
    /// Pending triggered skills, filled by the skill callbacks below and created on the first
    /// trigger; findNextActionFlow runs it before any unit in turn order.
    /// </summary>
    protected LinkListTask m_unitActionTask;
    /// <summary>
    /// Units still to act in the current turn, in order; the head is removed as each unit acts, and
    /// an empty list starts a new turn.
    /// </summary>
    protected List<GameObject> m_allUnitsList;
    /// <summary>
    /// Set by stateCheckFlow when a side is wiped out, so onTimeOut does not start a second
    /// completion.
    /// </summary>
    protected bool m_battleEnd = false;

    public PVPCombatFlowStateTask(GameObject battleManager):base(battleManager)
    {
        addTask(onEnterFlow());
    }

    /// <summary>
    /// Queued by the constructor; starts the first pass of the action loop after the enter-battle
    /// effects and wave-start skills.
    /// </summary>
    protected IEnumerator onEnterFlow()
    {
        D.Warn("[INFO]ComBatFlowStateTask->onEnterFlow: on enter task");
        m_unitHandler.triggerOverTimeEffect(Trigger_Point.ON_ENTER_BATTLE);
        m_battleManager.GetComponent<PVPAutoBattleHandler>().enabled = true;
        initWaveStartSkills();
        addTask(findNextActionFlow());
        yield return null;
    }

    protected IEnumerator onExitFlow()
    {
        D.Warn("[INFO]ComBatFlowStateTask->onExitFlow: on exit task");
        yield return null;
    }

    /// <summary>
    /// Picks the next thing to act and queues it, followed by a wait and a state check, which in
    /// turn queues this method again.
    /// </summary>
    protected IEnumerator findNextActionFlow()
    {
        // Triggered skills go first, ahead of the unit turn order.
        if (m_unitActionTask != null && !m_unitActionTask.isEmpty)
        {
            addTask(m_unitActionTask);
            addTask(waitForAllUnitMoveBackFinishFlow());
            addTask(stateCheckFlow());
        }
        else
        {
            Service.Get<BattleService>().battleUI.showUI();
            // The turn list is used up, so a new turn begins; for example, turn 1 becomes 2,
            // end-turn effects and status ticks run, then turn 2's order is built.
            if (m_allUnitsList == null || m_allUnitsList.Count <= 0)
            {
                m_battleControl.turn++;
                // The end-of-turn work is skipped only when the counter first reaches 1, so
                // nothing ticks before any unit has acted.
                if (m_battleControl.turn > 1)
                {
                    addTask(waitForAllUnitMoveBackFinishFlow());
                    addTask(m_unitHandler.triggerOverTimeEffectFlow(Trigger_Point.END_TURN));
                    // Every unit's over-time statuses update at once rather than one after
                    // another.
                    ParallelTasks updateTurnTask = new ParallelTasks(m_monoClass);
                    foreach (GameObject unit in m_unitHandler.allUnitsList)
                    {
                        BattleUnitData unitData = unit.GetComponent<BattleUnitData>();
                        updateTurnTask.addTask(unitData.updateUnitStatusOverTimesFlow());
                    }

                    addTask(updateTurnTask);
                }

                m_allUnitsList = m_battleControl.generateUnitForOneTurn();
                foreach (GameObject unit in m_allUnitsList)
                {
                    BattleUnitControl control = unit.GetComponent<BattleUnitControl>();
                    control.generateActionListForOneTurn(m_battleControl.turn);
                }
            }

            // Takes the head of the turn order and removes it, so the next pass picks the
            // following unit.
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

    protected IEnumerator stateCheckFlow()
    {
        // Either side being fully KOed ends the battle; otherwise control loops back to choose the
        // next actor.
        if(m_unitHandler.areAllUnitsInKOState(UNIT_SIDE.PLAYER) || m_unitHandler.areAllUnitsInKOState(UNIT_SIDE.OPPONENT))
        {
            m_battleEnd = true;
            addTask(pvpCompletedFlow());
        }
        else
        {
            addTask(findNextActionFlow());
        }
        yield return null;
    }

    protected IEnumerator waitForAllUnitMoveBackFinishFlow()
    {
        // The move-back wait is queued only once a side is fully KOed; in any other case this step
        // finishes at once.
        if (m_unitHandler.areAllUnitsInKOState(UNIT_SIDE.PLAYER) || m_unitHandler.areAllUnitsInKOState(UNIT_SIDE.OPPONENT))
        {
            addTask(m_unitHandler.waitForAllUnitsMoveBackFinishTask());
            yield return null;
        }
        else
        {
            yield break;
        }
    }

    protected IEnumerator pvpCompletedFlow()
    {
        PVPControl control = (PVPControl)m_battleControl;

        // Blocks until the whole server round trip, the return to the arena and the result popup
        // have finished.
        yield return m_battleControl.StartTask(EndBattleCoroutine(control.createArenaData())).UntilDone;

    }

    public IEnumerator EndBattleCoroutine(Dictionary<string, object> parameters)
    {
        var request = Service.Get<GameServerService>().EndPVPBattle(
            parameters,
            EVENT_ID.NONE);
        yield return request.UntilDone;

        if (request.Response.IsSuccess())
        {
            string json = request.Response.GetDecodedResponse();
            Debug.Log("End Battle json is " + json);
            var data = JsonReader.Deserialize<PVPEndBattleResponse>(json);
            GameUtility.GetGamePlayer().SetPVPData(GameConstant.KEY_ARENA_END_BATTLE_RESPONSE, data);
            // The score is posted only when the match changed the player's points, using the arena
            // point total from the reply.
            if (data.points_gained != 0)
            {
                FacebookHelper.PostScoreToFB(data.arena_points, null);
            }

            PVPControl control = (PVPControl)m_battleControl;

            yield return m_battleControl.StartTask(
              Service.Get<UpdateService>().EnterMainArenaCoroutine()).UntilDone;
            Service.Get<PopupService>().ShowPVPBattleResult(control.CreatePVPResult());
            if (OnBattleEnd != null)
            {
                OnBattleEnd.InvokeEvent();
            }
        }
        else
        {
            // Errors that HandleErrorMessage does not take care of get a connection popup, whose
            // callback resends with freshly built arena data; that resend is started but not
            // awaited here.
            if (!PopupService.HandleErrorMessage(request.Response.status_data))
            {

                Service.Get<PopupService>().ShowGeneralInfoPopup(
                    LocalizationConstant.POPUP_CONNECTION_ERROR_TEXT,
                    LocalizationConstant.POPUP_CONNECTION_ERROR_DESCRIPTION_TEXT,
                    string.Empty,
                    true,
                    action =>
                    {
                        PVPControl control = (PVPControl)m_battleControl;
                        m_battleControl.StartTask(EndBattleCoroutine(control.createArenaData()));
                    },
                    true);

            }
        }
    }

    /// <summary>
    /// Invoked after a successful end-battle reply once the result popup has been shown.
    /// </summary>
    public static GalnovoAction OnBattleEnd = null;



    public override void onPlayerHeroicRushTriggered(GameObject playerUnit)
    {
        if (m_unitActionTask == null)
        {
            m_unitActionTask = new LinkListTask(m_battleControl);
        }

        TriggeredSkillTask task = new TriggeredSkillTask(m_battleManager, playerUnit);

        // Appended to the tail, so heroic rushes run in the order they were triggered.
        m_unitActionTask.addTask(task);
    }

    public override void onPassiveSkillTriggered(Task passiveSkillTask)
    {
        if (m_unitActionTask == null)
        {
            m_unitActionTask = new PlayerActionTask(m_battleManager);
        }

        // Put at the head, so a passive skill runs before any triggered skills already queued.
        m_unitActionTask.addTaskToHead(passiveSkillTask);
    }

    /// <summary>
    /// The battle is paused and completion starts directly, outside the task chain; the guard only
    /// looks at m_battleEnd, which stateCheckFlow sets.
    /// </summary>
    public override void onTimeOut()
    {
        if(!m_battleEnd)
        {
            m_battleControl.pause();
            m_battleControl.StartTask(pvpCompletedFlow());
        }
        
    }
}

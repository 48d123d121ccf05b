/*
 * Marks the end of the main tutorial: on entry it completes its checkpoint at once and opens the
 * daily login when a main screen handler is in the scene. EndState saves the completed-tutorial
 * trigger point, moves the outer machine to the in-game state and reports completion to analytics.
 */
using System;
using EvbeDor;
using Lang;
using UnityEngine;

public class CompleteTutorialCPState : TutorialCPstate
{

    public CompleteTutorialCPState(int id, InstFSMManager FSM)
        : base(id, FSM) { }

    protected void onActionFin(System.Object[] param)
    {

    }

    public override void onEnterState()
    {
        base.onEnterState();
        D.Error("[TutorialService] - Incarnam 1 is completed. Tutorial is completed, but trigger tutorial may still appear!", false);
        compCheckPoint();
        DoInitDailyLogin();
    }

    public override void EndState()
    {
        Service.Get<TutorialService>().SaveTriggerPointState((int)TutorialPoint.TUTO_COMPLETED);
        m_FSM.ChangeState((int)FSMTutorialService.CPStateID.InGGame);
        AnalyticsManager.trackTutorialComplete();
    }

    public override void onExitState()
    {
        base.onExitState();
    }

    private void DoInitDailyLogin()
    {
        // FindObjectOfType returns null when no such object is loaded, and then the daily login is
        // skipped.
        MainScreenSceneHandler mainScreenScene = GameObject.FindObjectOfType<MainScreenSceneHandler>();
        if (mainScreenScene != null)
        {
            mainScreenScene.InitDailyLogin();
            mainScreenScene.OnDailyLoginClicked();
        }
    }

    protected override void defineSequence()
    {
        m_tutorialSeqFSM = new InstFSMManager();
    }
}

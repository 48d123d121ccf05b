/*
 * Shows the early bird offer on the main screen as the Incarnam 5 checkpoint, then completes the
 * checkpoint. Entry listens only for trigger events. A trigger event naming this checkpoint arms a
 * scene-load handler. That scene load finds the main screen handler, shows the offer and calls
 * compCheckPoint. Ending saves TUT_INCARNAM_5 and moves the outer machine to PreventExit.
 */
using UnityEngine;

public class Incarnam5CPState : TutorialCPstate {

    /// <summary>
    /// Only EndSeq, value 3, is registered in defineSequence. The other values are not used as
    /// steps here.
    /// </summary>
    public enum SeqStateID {
        BattleReward = 0,
        IncarnamEndSeqState,
        UnitEnhance,
        EndSeq,
        MAX
    };

    public Incarnam5CPState(int id, InstFSMManager FSM) : base(id, FSM) {

    }

    public override void onEnterState() {
        base.onEnterState();

        D.Warn("[Incarnam5CPState] -  Incarnam checkpoint state!");

        TutorialService.OnTriggerNextSequenceEvent += ActivateTriggerPoint;
    }
    
    /// <summary>
    /// Unlike the other checkpoints, this check does not compare against the current sequence: the
    /// checkpoint has no sequence of its own that would record a sub-checkpoint. It only skips when
    /// TUT_INCARNAM_5 is completed.
    /// </summary>
    private void EnterLastSubCheckpoint() {
        D.Error("Enter last sub checkpoint 1");
        if ( EvbeDor.Service.Get<TutorialService>().IsTriggerPointCompleted( (int)TriggerPointType.TUT_INCARNAM_5 )  ) {
            return;
        }

        D.Error("Enter last sub checkpoint 2");
        TutorialService.OnTriggerNextSequenceEvent -= ActivateTriggerPoint;
        DoInitEarlyBird();
    }

    private void DoInitEarlyBird() {
        // If no MainScreenSceneHandler exists when the scene finishes loading, nothing is shown
        // and the checkpoint is not completed. Both handlers are already detached by then, so
        // nothing here retries it.
        MainScreenSceneHandler mainScreenSceneHandler = GameObject.FindObjectOfType<MainScreenSceneHandler>();
        if (mainScreenSceneHandler != null) {
            D.Error("[Incarnam5CPState] - Showing early bird!");
            mainScreenSceneHandler.InitEarlyBird( true );
            
            compCheckPoint();
        }
    }

    private void OnMainSceneLoadFinish(object[] param) {
        SceneService.OnPostSceneLoaded -= OnMainSceneLoadFinish;

        EnterLastSubCheckpoint();
    }

    private void ActivateTriggerPoint(object[] param) {
        TutorialService.OnTriggerNextSequenceEvent -= ActivateTriggerPoint;

        TriggerPointType triggerPoint = (TriggerPointType)(int)param[0];
        int callBackCP = (int)param[1];

        if ( callBackCP != GetId() ) {
            return;
        }

        // The scene-load handler is attached only after a matching event, so the offer waits for
        // the next scene load instead of appearing at once.
        SceneService.OnPostSceneLoaded += OnMainSceneLoadFinish;
    }
    
    public override void onExitState() {
        base.onExitState();
        TutorialService.OnTriggerNextSequenceEvent -= ActivateTriggerPoint;
        SceneService.OnPostSceneLoaded -= OnMainSceneLoadFinish;

        m_tutorialSeqFSM.ChangeState( (int)SeqStateID.EndSeq );
    }


    public override void EndState() {
        
        onExitState();

        EvbeDor.Service.Get<TutorialService>().SaveTriggerPointState((int)TriggerPointType.TUT_INCARNAM_5);
        m_FSM.ChangeState( (int)FSM.CPState.PreventExit );
    }

    #region Private Methods
    protected override void defineSequence() {
        m_tutorialSeqFSM = new InstFSMManager();
        m_tutorialSeqFSM.AddState( new TutorialSeqState(this, (int)SeqStateID.EndSeq, m_tutorialSeqFSM) );
    }
    #endregion //Private Methods
}

/*
 * Runs the Incarnam 1 checkpoint with battle reward, Incarnam end and end steps, and turns saving
 * off on entry. A trigger event for this checkpoint picks a step. The first scene load after entry
 * resumes at the Incarnam end step if a sub checkpoint is recorded. Ending saves TUT_INCARNAM_1
 * and sends the outer machine straight to the Incarnam 2 checkpoint instead of PreventExit.
 */
using UnityEngine;

public class Incarnam1CPState : TutorialCPstate {

    public enum SeqStateID {
        BattleReward = 0,
        IncarnamEndSeqState,
        EndSeq,
        MAX
    };

    public Incarnam1CPState(int id, InstFSMManager FSM) : base(id, FSM) {

    }

    public override void onEnterState() {
        base.onEnterState();
        D.Warn("[Incarnam1CPState] OnEnterState()" );

        EvbeDor.Service.Get<TutorialService>().DisableSaving();

        TutorialService.OnTriggerNextSequenceEvent += ActivateTriggerPoint;
        SceneService.OnPostSceneLoaded += OnMainSceneLoadFinish;        
    }

    private void EnterLastSubCheckpoint() {
        int lastTutSubCheck = GameUtility.GetGamePlayer().GetLastCompletedTutorialSubCheckpoint();

        // The resume is skipped for -1 (nothing recorded), for a recorded id equal to the running
        // step's id, and once TUT_INCARNAM_1 is saved. Example: recorded 0 with BattleReward
        // running returns, while recorded 0 with no step running enters IncarnamEndSeqState.
        if ( lastTutSubCheck == -1 || 
             ( getCurSeq != null && getCurSeq.GetId() == lastTutSubCheck ) ||
             EvbeDor.Service.Get<TutorialService>().IsTriggerPointCompleted( (int)TriggerPointType.TUT_INCARNAM_1 )  ) {
            return;
        }

        TutorialService.OnTriggerNextSequenceEvent -= ActivateTriggerPoint;
        D.Warn("[Incarnam1CPState] EnterLastSubCheckPoint: " + (int)SeqStateID.IncarnamEndSeqState );

        m_tutorialSeqFSM.ChangeState( (int)SeqStateID.IncarnamEndSeqState );
    }

    private void OnMainSceneLoadFinish(object[] param) {
        SceneService.OnPostSceneLoaded -= OnMainSceneLoadFinish;

        EnterLastSubCheckpoint();
    }

    public override void onExitState() {
        base.onExitState();
        TutorialService.OnTriggerNextSequenceEvent -= ActivateTriggerPoint;
        SceneService.OnPostSceneLoaded -= OnMainSceneLoadFinish;
        
        m_tutorialSeqFSM.ChangeState( (int)SeqStateID.EndSeq );
    }
    
    public override void  EndState() {

        D.Warn("[Incarnam1CPState.cs] Completed Incarnam 1 CP State CheckPoint!!!" );

        // The exit runs first, so both handlers are gone and the sequence sits at EndSeq before
        // the trigger point is saved and the outer state changes.
        onExitState();
        EvbeDor.Service.Get<TutorialService>().SaveTriggerPointState((int)TriggerPointType.TUT_INCARNAM_1);

        GoNextTutorialCheckPoint();
    }

    private void GoNextTutorialCheckPoint() {
        m_FSM.ChangeState( (int)FSM.CPState.Incarnam2Checkpoint);
    }

    #region Button Callbacks
    private void ActivateTriggerPoint(object[] param) {
        // Only the trigger handler detaches here. The scene-load handler stays attached, so a
        // later scene load can still resume the Incarnam end step.
        TutorialService.OnTriggerNextSequenceEvent -= ActivateTriggerPoint;

        TriggerPointType triggerPoint = (TriggerPointType)(int)param[0];
        int callBackCP = (int)param[1];

        if ( callBackCP != GetId() ) {
            return;
        }

        // Trigger and debug-console events enter the Incarnam end step unless it is already
        // running. Other types start the battle reward step.
        if ( triggerPoint == TriggerPointType.DEBUG_CONSOLE || triggerPoint == TriggerPointType.TRIGGER ) {
            if ( getCurSeq == null ) {
                m_tutorialSeqFSM.ChangeState( (int)SeqStateID.IncarnamEndSeqState );
            }
            else if ( getCurSeq.GetId() != (int)SeqStateID.IncarnamEndSeqState  ) {
                m_tutorialSeqFSM.ChangeState( (int)SeqStateID.IncarnamEndSeqState );
            }
        }
        else {
            m_tutorialSeqFSM.ChangeState( (int)SeqStateID.BattleReward );
        }
    }
    #endregion //Button Callbacks

    #region Private Methods
    protected override void defineSequence() {
        m_tutorialSeqFSM = new InstFSMManager();
        m_tutorialSeqFSM.AddState( new BattleRewardSeqState(this, (int)SeqStateID.BattleReward, m_tutorialSeqFSM) );
        m_tutorialSeqFSM.AddState( new IncarnamEndSeqState(this, (int)SeqStateID.IncarnamEndSeqState, m_tutorialSeqFSM) );
        m_tutorialSeqFSM.AddState( new TutorialSeqState(this, (int)SeqStateID.EndSeq, m_tutorialSeqFSM) );
    }
    #endregion //Private Methods
}

/*
 * Runs the Incarnam 2 checkpoint through battle reward, Incarnam end, unit enhance and end steps
 * held in an inner sequence machine. Entry attaches a trigger-event handler and a scene-load
 * handler. The trigger event chooses a step, and the first scene load resumes at the Incarnam end
 * step when a sub checkpoint is recorded. Ending saves TUT_INCARNAM_2 and moves the outer machine
 * to PreventExit.
 */
using UnityEngine;
using EvbeDor;

public class Incarnam2CPState : TutorialCPstate {
    /// <summary>
    /// Numbering starts at 1, so the ids are BattleReward 1, IncarnamEndSeqState 2, UnitEnhance 3
    /// and EndSeq 4. A recorded sub checkpoint is compared against these values.
    /// </summary>
    public enum SeqStateID {
        BattleReward = 1,
        IncarnamEndSeqState,
        UnitEnhance,
        EndSeq
    };

    private MultiDownloader m_downloader;
    private bool m_isDebug;

    public Incarnam2CPState(int id, InstFSMManager FSM) : base(id, FSM) {

    }

    public override void onEnterState() {
        base.onEnterState();

        D.Warn("[Incarnam2CPState] -  Incarnam 2 checkpoint state!");

        TutorialService.OnTriggerNextSequenceEvent += ActivateTriggerPoint;
        SceneService.OnPostSceneLoaded += OnMainSceneLoadFinish;
    }

    private void EnterLastSubCheckpoint() {
        int lastTutSubCheck = GameUtility.GetGamePlayer().GetLastCompletedTutorialSubCheckpoint();

        // A recorded -1 means there is nothing to resume. With 2 recorded and IncarnamEndSeqState
        // running, it returns. With 2 recorded and BattleReward running, it switches to the
        // Incarnam end step.
        if ( lastTutSubCheck == -1 || 
             ( getCurSeq != null && getCurSeq.GetId() == lastTutSubCheck ) ||
             EvbeDor.Service.Get<TutorialService>().IsTriggerPointCompleted( (int)TriggerPointType.TUT_INCARNAM_2 )  ) {
            return;
        }

        TutorialService.OnTriggerNextSequenceEvent -= ActivateTriggerPoint;

        D.Warn("[Incarnam2CPState] EnterLastSubCheckPoint: " + (int)SeqStateID.IncarnamEndSeqState);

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

    public override void EndState() {
        onExitState();

        EvbeDor.Service.Get<TutorialService>().SaveTriggerPointState((int)TriggerPointType.TUT_INCARNAM_2);
        m_FSM.ChangeState( (int)FSM.CPState.PreventExit );
    }

    #region Button Callbacks
    private void ActivateTriggerPoint(object[] param) {
        // Both handlers detach before the id check, so an event meant for another checkpoint also
        // drops the pending scene-load resume.
        TutorialService.OnTriggerNextSequenceEvent -= ActivateTriggerPoint;
        SceneService.OnPostSceneLoaded -= OnMainSceneLoadFinish;

        TriggerPointType triggerPoint = (TriggerPointType)(int)param[0];
        int callBackCP = (int)param[1];

        if ( callBackCP != GetId() ) {
            return;
        }

        // A repeated trigger or debug-console event leaves a running Incarnam end step alone.
        // Other types go to battle reward.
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
        // UnitEnhance is registered under id 3, but no code in this class enters it.
        m_tutorialSeqFSM.AddState( new UnitEnhanceSeqState(this, (int)SeqStateID.UnitEnhance, m_tutorialSeqFSM) );
        m_tutorialSeqFSM.AddState( new TutorialSeqState(this, (int)SeqStateID.EndSeq, m_tutorialSeqFSM) );
    }
    #endregion //Private Methods
}

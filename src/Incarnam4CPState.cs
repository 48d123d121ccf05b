/*
 * Runs the Incarnam 4 checkpoint with battle reward, Incarnam end, unit promotion and end steps.
 * Entry attaches a trigger-event handler and a scene-load handler. A trigger event for this
 * checkpoint chooses between battle reward and Incarnam end. The first scene load resumes at
 * Incarnam end when a sub checkpoint is recorded. Ending saves TUT_INCARNAM_4 and moves the outer
 * machine to PreventExit.
 */
using UnityEngine;

public class Incarnam4CPState : TutorialCPstate {

    public enum SeqStateID {
        BattleReward = 0,
        IncarnamEndSeqState,
        UnitPromotion,
        EndSeq,
        MAX
    };

    public Incarnam4CPState(int id, InstFSMManager FSM) : base(id, FSM) {

    }

    public override void onEnterState() {
        base.onEnterState();

        D.Error("[Incarnam4CPState] -  Incarnam 4 checkpoint state!");

        TutorialService.OnTriggerNextSequenceEvent += ActivateTriggerPoint;
        SceneService.OnPostSceneLoaded += OnMainSceneLoadFinish;
    }
    
    private void EnterLastSubCheckpoint() {
        int lastTutSubCheck = GameUtility.GetGamePlayer().GetLastCompletedTutorialSubCheckpoint();

        // Returns for -1 (no sub checkpoint), for a recorded id matching the running step, or once
        // TUT_INCARNAM_4 is saved. Any other recorded id, such as 2 for unit promotion, resumes at
        // IncarnamEndSeqState.
        if ( lastTutSubCheck == -1 || 
             ( getCurSeq != null && getCurSeq.GetId() == lastTutSubCheck ) ||
             EvbeDor.Service.Get<TutorialService>().IsTriggerPointCompleted( (int)TriggerPointType.TUT_INCARNAM_4 )  ) {
            return;
        }

        TutorialService.OnTriggerNextSequenceEvent -= ActivateTriggerPoint;
        D.Warn("[Incarnam4CPState] EnterLastSubCheckPoint: " + (int)SeqStateID.IncarnamEndSeqState);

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
        
        // The exit detaches both handlers and parks the sequence at EndSeq before the save and the
        // outer change.
        onExitState();

        EvbeDor.Service.Get<TutorialService>().SaveTriggerPointState((int)TriggerPointType.TUT_INCARNAM_4);
        m_FSM.ChangeState( (int)FSM.CPState.PreventExit );
    }

    #region Button Callbacks
    private void ActivateTriggerPoint(object[] param) {
        // Only this handler detaches. The scene-load handler stays, so a scene load after a
        // trigger event can still resume the Incarnam end step.
        TutorialService.OnTriggerNextSequenceEvent -= ActivateTriggerPoint;

        TriggerPointType triggerPoint = (TriggerPointType)(int)param[0];
        int callBackCP = (int)param[1];

        if ( callBackCP != GetId() ) {
            return;
        }

        // Trigger and debug-console events switch to Incarnam end only when it is not already
        // running. Other types start battle reward.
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
        m_tutorialSeqFSM.AddState( new UnitPromotionSeqState(this, (int)SeqStateID.UnitPromotion, m_tutorialSeqFSM) );
        m_tutorialSeqFSM.AddState( new TutorialSeqState(this, (int)SeqStateID.EndSeq, m_tutorialSeqFSM) );
    }
    #endregion //Private Methods
}

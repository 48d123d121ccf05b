/*
 * Runs the Incarnam 1-3 tutorial checkpoint with an inner sequence machine of battle reward,
 * Incarnam end, unit equip and end steps. On entry it listens for trigger events and for the next
 * scene load. A trigger event addressed to this checkpoint picks the battle reward or the Incarnam
 * end step. The scene load resumes at the Incarnam end step when a sub checkpoint is on record.
 * Ending saves TUT_INCARNAM_1_3 and hands the outer machine to PreventExit.
 */
using UnityEngine;

public class Incarnam13CPState : TutorialCPstate {

    public enum SeqStateID {
        BattleReward = 0,
        IncarnamEndSeqState,
        UnitEquip,
        EndSeq,
        MAX
    };

    public Incarnam13CPState(int id, InstFSMManager FSM) : base(id, FSM) {

    }

    public override void onEnterState() {
        base.onEnterState();

        D.Warn("[Incarnam13CPState] -  Incarnam checkpoint state!");

        TutorialService.OnTriggerNextSequenceEvent += ActivateTriggerPoint;
        SceneService.OnPostSceneLoaded += OnMainSceneLoadFinish;
    }
    
    private void EnterLastSubCheckpoint() {
        int lastTutSubCheck = GameUtility.GetGamePlayer().GetLastCompletedTutorialSubCheckpoint();

        // There is no resume when nothing is recorded (-1), when the running step already has the
        // recorded id, or when TUT_INCARNAM_1_3 is saved. Otherwise any recorded id, even 2 for
        // unit equip, restarts at IncarnamEndSeqState.
        if ( lastTutSubCheck == -1 || 
             ( getCurSeq != null && getCurSeq.GetId() == lastTutSubCheck ) ||
             EvbeDor.Service.Get<TutorialService>().IsTriggerPointCompleted( (int)TriggerPointType.TUT_INCARNAM_1_3 )  ) {
            return;
        }

        TutorialService.OnTriggerNextSequenceEvent -= ActivateTriggerPoint;
        D.Warn("[Incarnam13CPState] EnterLastSubCheckPoint: " + (int)SeqStateID.IncarnamEndSeqState);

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

    /// <summary>
    /// The exit runs first, then the trigger point is saved, then the outer machine moves to
    /// PreventExit.
    /// </summary>
    public override void EndState() {

        onExitState();

        EvbeDor.Service.Get<TutorialService>().SaveTriggerPointState((int)TriggerPointType.TUT_INCARNAM_1_3);
        m_FSM.ChangeState( (int)FSM.CPState.PreventExit );
    }

    #region Button Callbacks
    private void ActivateTriggerPoint(object[] param) {
        // Both handlers are detached before the id check, so any trigger event, whichever
        // checkpoint it names, also cancels the scene-load resume.
        TutorialService.OnTriggerNextSequenceEvent -= ActivateTriggerPoint;
        SceneService.OnPostSceneLoaded -= OnMainSceneLoadFinish;

        TriggerPointType triggerPoint = (TriggerPointType)(int)param[0];
        int callBackCP = (int)param[1];

        if ( callBackCP != GetId() ) {
            return;
        }

        // Trigger and debug-console events enter the Incarnam end step only when a different step,
        // or none, is running, so a repeated event does not restart it.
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
        // No code in this class enters UnitEquip directly.
        m_tutorialSeqFSM.AddState( new UnitEquipSeqState(this, (int)SeqStateID.UnitEquip, m_tutorialSeqFSM) );
        m_tutorialSeqFSM.AddState( new TutorialSeqState(this, (int)SeqStateID.EndSeq, m_tutorialSeqFSM) );
    }
    #endregion //Private Methods
}

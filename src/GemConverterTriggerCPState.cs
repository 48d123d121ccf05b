/*
 * Drives the gem converter tutorial checkpoint through an inner sequence machine that holds battle
 * reward, gem converter and end steps. On entry it attaches a trigger-event handler and a
 * scene-load handler. A trigger event addressed to this checkpoint picks a step. The first scene
 * load resumes the gem converter step when a sub checkpoint is on record. EndState runs the exit,
 * saves TUT_GEM_CONVERTER as completed and moves the outer machine to PreventExit.
 */
using UnityEngine;

public class GemConverterTriggerCPState :  TutorialCPstate {
    
    /// <summary>
    /// These values are the ids under which defineSequence registers each step, so BattleReward is
    /// 0 and TriggerGemConverter is 1. ChangeState calls and the sub-checkpoint comparison both use
    /// them.
    /// </summary>
    public enum SeqStateID {
        BattleReward = 0,
        TriggerGemConverter,
        EndSeq,
        MAX
    };

    public GemConverterTriggerCPState(int id, InstFSMManager FSM) : base(id, FSM) {

    }

    public override void onEnterState() {
        base.onEnterState();

        D.Warn("[GemConverterTriggerCPState] -  Arena checkpoint state!");

        TutorialService.OnTriggerNextSequenceEvent += ActivateTriggerPoint;
        SceneService.OnPostSceneLoaded += OnMainSceneLoadFinish;
    }

    private void EnterLastSubCheckpoint() {
        int lastTutSubCheck = GameUtility.GetGamePlayer().GetLastCompletedTutorialSubCheckpoint();

        // The resume is skipped when no sub checkpoint was recorded (-1), when the running step
        // already has the recorded id, or when the trigger point is already saved. Any other
        // recorded value resumes at TriggerGemConverter: with 0 recorded and no step running, the
        // gem converter step starts.
        if ( lastTutSubCheck == -1 || 
             ( getCurSeq != null && getCurSeq.GetId() == lastTutSubCheck ) ||
             EvbeDor.Service.Get<TutorialService>().IsTriggerPointCompleted( (int)TriggerPointType.TUT_GEM_CONVERTER )  ) {
            return;
        }

        // The trigger handler is detached so that a later trigger event cannot switch away from
        // the step just resumed.
        TutorialService.OnTriggerNextSequenceEvent -= ActivateTriggerPoint;
        D.Warn("[GemConverterTriggerCPState] EnterLastSubCheckPoint: " + (int)SeqStateID.TriggerGemConverter);

        m_tutorialSeqFSM.ChangeState( (int)SeqStateID.TriggerGemConverter );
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
        onExitState();

        EvbeDor.Service.Get<TutorialService>().SaveTriggerPointState((int)TriggerPointType.TUT_GEM_CONVERTER);
        m_FSM.ChangeState( (int)FSM.CPState.PreventExit );
    }


    #region Button Callbacks
    private void ActivateTriggerPoint(object[] param) {
        // Both handlers detach before the id check, so an event meant for another checkpoint still
        // leaves this one listening to neither.
        TutorialService.OnTriggerNextSequenceEvent -= ActivateTriggerPoint;
        SceneService.OnPostSceneLoaded -= OnMainSceneLoadFinish;

        TriggerPointType triggerPoint = (TriggerPointType)(int)param[0];
        int callBackCP = (int)param[1];

        if ( callBackCP != GetId() ) {
            return;
        }

        // Trigger and debug-console events open the gem converter step unless it is already
        // running. Any other trigger type goes to the battle reward step.
        if ( triggerPoint == TriggerPointType.DEBUG_CONSOLE || triggerPoint == TriggerPointType.TRIGGER ) {
            if ( getCurSeq == null ) {
                m_tutorialSeqFSM.ChangeState( (int)SeqStateID.TriggerGemConverter );
            }
            else if ( getCurSeq.GetId() != (int)SeqStateID.TriggerGemConverter ) {
                m_tutorialSeqFSM.ChangeState( (int)SeqStateID.TriggerGemConverter );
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
        m_tutorialSeqFSM.AddState( new GemConverterSeqState(this, (int)SeqStateID.TriggerGemConverter, m_tutorialSeqFSM) );
        m_tutorialSeqFSM.AddState( new TutorialSeqState(this, (int)SeqStateID.EndSeq, m_tutorialSeqFSM) );
    }
    #endregion //Private Methods
}

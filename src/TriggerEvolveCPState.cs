/*
 * Runs the evolve tutorial checkpoint with a unit evolve step and an end step. Entry attaches a
 * trigger-event handler and a scene-load handler. Ending runs the exit, saves TUT_EVOLVE and moves
 * the outer machine to PreventExit.
 */
using UnityEngine;

/// <summary>
/// Evolve checkpoint. Its sequence starts from a trigger event, and again at the main scene after a restart.
/// </summary>
public class TriggerEvolveCPState : TutorialCPstate {
    
    /// <summary>
    /// UnitEvolve is 0, the value that the scene-load check compares the recorded sub checkpoint
    /// against.
    /// </summary>
    public enum SeqStateID {
        UnitEvolve = 0,
        EndSeq,
        MAX
    };
    

    public TriggerEvolveCPState(int id, InstFSMManager FSM) : base(id, FSM) {

    }

    public override void onEnterState() {
        base.onEnterState();

        D.Warn("[TriggerEvolveCPState] - Trigger Evolution!");
        
        TutorialService.OnTriggerNextSequenceEvent += ActivateTriggerPoint;
        SceneService.OnPostSceneLoaded += OnMainSceneLoadFinish;
    }

    /// <summary>A lesson left half-way by a restart is played again from its start, as the other checkpoints resume theirs.</summary>
    private void OnMainSceneLoadFinish(object[] param) {
        SceneService.OnPostSceneLoaded -= OnMainSceneLoadFinish;
        // The resume happens only when the recorded sub checkpoint is exactly 0 (UnitEvolve) and
        // that step is not already current. A -1 or any other value leaves the sequence alone. The
        // trigger handler detaches first, so a later event cannot start the step again.
        if ( GameUtility.GetGamePlayer().GetLastCompletedTutorialSubCheckpoint() == (int)SeqStateID.UnitEvolve && m_tutorialSeqFSM.GetCurrentStateId() != (int)SeqStateID.UnitEvolve ) {
            TutorialService.OnTriggerNextSequenceEvent -= ActivateTriggerPoint;
            m_tutorialSeqFSM.ChangeState( (int)SeqStateID.UnitEvolve );
        }
    }

    public override void onExitState() {
        base.onExitState();
        TutorialService.OnTriggerNextSequenceEvent -= ActivateTriggerPoint;
        SceneService.OnPostSceneLoaded -= OnMainSceneLoadFinish;

        m_tutorialSeqFSM.ChangeState( (int)SeqStateID.EndSeq );
    }

    public override void EndState() {
        onExitState();

        EvbeDor.Service.Get<TutorialService>().SaveTriggerPointState((int)TriggerPointType.TUT_EVOLVE);
        m_FSM.ChangeState( (int)FSM.CPState.PreventExit );
    }

    #region Button Callbacks
    private void ActivateTriggerPoint(object[] param) {
        // Detaches on any event, matching or not, while the scene-load handler stays attached.
        TutorialService.OnTriggerNextSequenceEvent -= ActivateTriggerPoint;

        TriggerPointType triggerPoint = (TriggerPointType)(int)param[0];
        int callBackCP = (int)param[1];

        if ( callBackCP != GetId() ) {
            return;
        }

        // Only TRIGGER starts the evolve step, and it does so even if that step is already
        // running. Debug-console and other types are ignored.
        if ( triggerPoint == TriggerPointType.TRIGGER ) {
            m_tutorialSeqFSM.ChangeState( (int)SeqStateID.UnitEvolve );
        }
    }
    #endregion //Button Callbacks


    #region Private Methods
    protected override void defineSequence() {
        m_tutorialSeqFSM = new InstFSMManager();
        m_tutorialSeqFSM.AddState( new UnitEvolveSeqState(this, (int)SeqStateID.UnitEvolve, m_tutorialSeqFSM) );
        m_tutorialSeqFSM.AddState( new TutorialSeqState(this, (int)SeqStateID.EndSeq, m_tutorialSeqFSM) );

    }
    #endregion //Private Methods
}

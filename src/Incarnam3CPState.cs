/*
 * A checkpoint with no sequence steps of its own: entry only runs the base entry, and ending moves
 * the outer machine to the idle checkpoint.
 */
using UnityEngine;

public class Incarnam3CPState :  TutorialCPstate {

    public enum SeqStateID {
        EndSeq = 0,
        MAX
    };

    public Incarnam3CPState(int id, InstFSMManager FSM) : base(id, FSM) {

    }

    public override void onEnterState() {
        base.onEnterState();
    }

    
    public override void onExitState() {
        base.onExitState();

        m_tutorialSeqFSM.ChangeState( (int)SeqStateID.EndSeq );
    }
    
    public override void EndState() {
        // The outer state changes before this checkpoint's own exit runs.
        m_FSM.ChangeState( (int)FSM.CPState.IdleCheckpoint );
        onExitState();
    }


    #region Private Methods
    protected override void defineSequence() {
        m_tutorialSeqFSM = new InstFSMManager();
    }
    #endregion //Private Methods
}

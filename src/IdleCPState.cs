/*
 * Marks the idle checkpoint complete as soon as it is entered. Its sequence machine holds no
 * steps.
 */
using UnityEngine;

public class IdleCPState : TutorialCPstate {

    public IdleCPState(int id, InstFSMManager FSM) : base(id, FSM) {
        
    }

    protected void onActionFin(object[] param) {
    }

    
    public override void onEnterState() {
        base.onEnterState();
        D.Warn("[Idle] - Checkpoint is completed!");

        compCheckPoint();
    }

    /// <summary>
    /// This is left empty, so ending this checkpoint moves the outer machine nowhere.
    /// </summary>
    public override void EndState() {
    }

    public override void onExitState() {
        base.onExitState();
    }

    #region Private Methods
    protected override void defineSequence() {
        m_tutorialSeqFSM = new InstFSMManager();
    }
    #endregion //Private Methods
}

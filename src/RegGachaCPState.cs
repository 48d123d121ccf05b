/*
 * Runs the registration gacha tutorial unless the player's settings already record the claim.
 * Entry either starts the main scene step or, when the stored value is 1, completes the checkpoint
 * at once. Ending exits the sequence and moves the outer machine to the idle checkpoint.
 */
using UnityEngine;

public class RegGachaCPState :  TutorialCPstate {
    
    public enum SeqStateID {
        MainScene = 0,
        RegGachaScene,
        EndSeq,
        MAX
    };

    public RegGachaCPState(int id, InstFSMManager FSM) : base(id, FSM) {
        
    }

    public override void onEnterState() {
        base.onEnterState();

        int state = GameUtility.GetGamePlayer().GetSetting(GameConstant.KEY_TUTORIAL_REG_GACHA_CLAIM);
        // Only a stored 1 counts as claimed. A 0 or any other value starts the tutorial from the
        // main scene step.
        bool isRegGachaDone = ( state == 1 );

        if (!isRegGachaDone) {
            m_tutorialSeqFSM.ChangeState( (int)SeqStateID.MainScene );
        }
        else {
            compCheckPoint();
        }
    }


    public override void onExitState() {
        base.onExitState();

        m_tutorialSeqFSM.ChangeState( (int)SeqStateID.EndSeq );
    }

    public override void  EndState() {
        // The exit runs before the log and the outer change.
        onExitState();
        D.Warn("[RegGachaCPState] - End");

        GoNextTutorialCheckPoint();
    }

    private void GoNextTutorialCheckPoint() {
        m_FSM.ChangeState( (int)FSM.CPState.IdleCheckpoint );
    }

    #region Private Methods
    protected override void defineSequence() {
        m_tutorialSeqFSM = new InstFSMManager();
        m_tutorialSeqFSM.AddState( new MainSceneSeqState(this, (int)SeqStateID.MainScene, m_tutorialSeqFSM) );
        m_tutorialSeqFSM.AddState( new RegGachaSceneSeqState(this, (int)SeqStateID.RegGachaScene, m_tutorialSeqFSM) );
        m_tutorialSeqFSM.AddState( new TutorialSeqState(this, (int)SeqStateID.EndSeq, m_tutorialSeqFSM) );
    }
    #endregion //Private Methods
}

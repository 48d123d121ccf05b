/*
 * Starts the tutorial set-up checkpoint with start scene, character selection and end steps, then
 * hands over to the first Incarnam battle checkpoint.
 */
using UnityEngine;

public class SettingUpCPState : TutorialCPstate {
    
    public enum SeqStateID {
        StartScene = 0,
        BossFight,
        SelectCharacter,
        EndSeq,
        MAX
    };

    public SettingUpCPState(int id, InstFSMManager FSM) : base(id, FSM) {

    }

    public override void onEnterState() {
        base.onEnterState();

        // Arriving from HardTutorialCheckpoint skips the start scene and goes straight to
        // character selection. Any other previous state starts from the start scene.
        if (m_FSM.GetPreviousStateId() != (int)FSM.CPState.HardTutorialCheckpoint) {
            m_tutorialSeqFSM.ChangeState( (int)SeqStateID.StartScene );
        }
        else {
            m_tutorialSeqFSM.ChangeState( (int)SeqStateID.SelectCharacter );
        }
    }


    public override void onExitState() {
        base.onExitState();

        m_tutorialSeqFSM.ChangeState( (int)SeqStateID.EndSeq );
    }

    public override void  EndState() {
        D.Warn("[SettingUpCPState] - End Tutorial");
        // EndState changes the outer state directly and does not call onExitState itself.
        m_FSM.ChangeState( (int)FSM.CPState.Incarnam1BattleCheckpoint );
    }

    #region Private Methods
    protected override void defineSequence() {
        m_tutorialSeqFSM = new InstFSMManager();          
        // BossFight has an enum value but is not registered here.
        m_tutorialSeqFSM.AddState( new StartSceneSeqState(this, (int)SeqStateID.StartScene, m_tutorialSeqFSM) );
        m_tutorialSeqFSM.AddState( new SelectCharacterSeqState(this, (int)SeqStateID.SelectCharacter, m_tutorialSeqFSM) );
        m_tutorialSeqFSM.AddState( new TutorialSeqState(this, (int)SeqStateID.EndSeq, m_tutorialSeqFSM) );
    }
    #endregion //Private Methods
}

/*
 * Starts the first Incarnam battle checkpoint. Entry sets up tutorial character data and begins
 * the main scene step at once, with battle confirm and battle scene steps registered behind it. A
 * trigger event for this checkpoint can send the sequence back to the main scene step. It has no
 * scene-load handler, and ending it neither saves a trigger point nor moves the outer machine.
 */
using UnityEngine;

public class Incarnam1BattleCPState :  TutorialCPstate {
    public enum SeqStateID {
        MainScene = 0,
        BattleConfirm,
        BattleScene,
        EndSeq,
        MAX
    };

    public Incarnam1BattleCPState(int id, InstFSMManager FSM) : base(id, FSM) {
        
    }

    public override void onEnterState() {
        base.onEnterState();
        D.Warn("[Incarnam1BattleCPState] OnEnterState()" );

        EvbeDor.Service.Get<TutorialService>().InitTutorialCharacterData();

        TutorialService.OnTriggerNextSequenceEvent += ActivateTriggerPoint;

        m_tutorialSeqFSM.ChangeState( (int)SeqStateID.MainScene );
    }

    private void ActivateTriggerPoint(object[] param) {
        // The handler detaches on the first event for any checkpoint, so at most one event is
        // handled per entry.
        TutorialService.OnTriggerNextSequenceEvent -= ActivateTriggerPoint;

        TriggerPointType triggerPoint = (TriggerPointType)(int)param[0];
        int callBackCP = (int)param[1];

        if ( callBackCP != GetId() ) {
            return;
        }

        // Any other trigger type is ignored here. The main scene step is re-entered only if some
        // other step, or none, is running.
        if ( triggerPoint == TriggerPointType.DEBUG_CONSOLE || triggerPoint == TriggerPointType.TRIGGER ) {
            if ( getCurSeq == null ) {
                m_tutorialSeqFSM.ChangeState( (int)SeqStateID.MainScene );
            }
            else if ( getCurSeq.GetId() != (int)SeqStateID.MainScene  ) {
                m_tutorialSeqFSM.ChangeState( (int)SeqStateID.MainScene );
            }
        } 
    }

    public override void onExitState() {
        base.onExitState();
        TutorialService.OnTriggerNextSequenceEvent -= ActivateTriggerPoint;

        m_tutorialSeqFSM.ChangeState( (int)SeqStateID.EndSeq );
    }

    public override void  EndState() {
        D.Warn("[Incarnam1BattleCPState.cs] Exit" );
        onExitState();
    }

    #region Private Methods
    protected override void defineSequence() {
        m_tutorialSeqFSM = new InstFSMManager();
        m_tutorialSeqFSM.AddState( new MainSceneSeqState(this, (int)SeqStateID.MainScene, m_tutorialSeqFSM) );
        m_tutorialSeqFSM.AddState( new BattleConfirmSeqState(this, (int)SeqStateID.BattleConfirm, m_tutorialSeqFSM) );
        m_tutorialSeqFSM.AddState( new Incarnam1BattleSeqState(this, (int)SeqStateID.BattleScene, m_tutorialSeqFSM) );
        m_tutorialSeqFSM.AddState( new TutorialSeqState(this, (int)SeqStateID.EndSeq, m_tutorialSeqFSM) );
    }
    #endregion //Private Methods
}

/*
 * Runs the boss battle checkpoint: entering starts the inner sequence at its battle scene step,
 * exiting moves it to EndSeq, and EndState exits first and then switches the outer tutorial
 * machine to the gacha checkpoint.
 */
using EvbeDor;
using Lang;
using UnityEngine;

public class BossBattleCPState : TutorialCPstate
{
    public enum SeqStateID
    {
        BattleScene,
        EndSeq,

        MAX
    };

    public BossBattleCPState(int id, InstFSMManager FSM) : base(id, FSM) { }

    public override void onEnterState()
    {
        base.onEnterState();

        m_tutorialSeqFSM.ChangeState((int)SeqStateID.BattleScene);
    }

    public override void onExitState()
    {
        base.onExitState();
        m_tutorialSeqFSM.ChangeState((int)SeqStateID.EndSeq);
    }

    public override void EndState()
    {
        // Exiting first puts the inner sequence at EndSeq before the outer machine leaves this
        // checkpoint.
        onExitState();
        GoNextTutorialCheckPoint();
    }

    private void GoNextTutorialCheckPoint()
    {
        D.Warn("[BossBattleCPState.cs] - Ended Boss Battle");
        m_FSM.ChangeState((int)FSMTutorialService.CPStateID.Gacha);
    }

    protected override void defineSequence()
    {
        m_tutorialSeqFSM = new InstFSMManager();
        m_tutorialSeqFSM.AddState(new BossFightBattleSeqState(this, (int)SeqStateID.BattleScene, m_tutorialSeqFSM));
        m_tutorialSeqFSM.AddState(new TutorialSeqState(this, (int)SeqStateID.EndSeq, m_tutorialSeqFSM));
    }
}

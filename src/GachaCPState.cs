/*
 * Runs the premium gacha checkpoint. On entry, a player setting of 1 under the premium gacha claim
 * key means the reward is already claimed, and the checkpoint completes at once. Otherwise the
 * inner sequence starts at the gacha scene step when that scene is loaded, or at the main scene
 * step. EndState exits, which moves the inner sequence to EndSeq, then sends the outer machine to
 * the end-tutorial checkpoint.
 */
using EvbeDor;
using Lang;
using UnityEngine;

public class GachaCPState : TutorialCPstate
{
    public enum SeqStateID
    {
        MainScene,
        GachaScene,
        EndSeq,

        MAX
    };

    public GachaCPState(int id, InstFSMManager FSM) : base(id, FSM) { }

    public override void onEnterState()
    {
        base.onEnterState();
        D.Warn("[GachaCPState] - Enter");
		
		// Any value other than 1 counts as not claimed.
		bool hasClaimedReward = GameUtility.GetGamePlayer().GetSetting(GameConstant.KEY_TUTORIAL_PREMIUM_GACHA_CLAIM) == 1;
        if(!hasClaimedReward)
        {
            if (Service.Get<SceneService>().IsGachaScene())
                m_tutorialSeqFSM.ChangeState((int)SeqStateID.GachaScene);
            else
                m_tutorialSeqFSM.ChangeState((int)SeqStateID.MainScene);
        }
        else
        {
            compCheckPoint();
        }
    }

    public override void onExitState()
    {
        base.onExitState();
        m_tutorialSeqFSM.ChangeState((int)SeqStateID.EndSeq);
    }

    public override void EndState()
    {
        onExitState();
        D.Warn("[GachaCPState] - End");
        GoNextTutorialCheckPoint();
    }

    private void GoNextTutorialCheckPoint()
    {
        m_FSM.ChangeState((int)FSMTutorialService.CPStateID.EndTutorial);
    }

    protected override void defineSequence()
    {
        m_tutorialSeqFSM = new InstFSMManager();
        m_tutorialSeqFSM.AddState(new MainSceneSeqState(this, (int)SeqStateID.MainScene, m_tutorialSeqFSM));
        m_tutorialSeqFSM.AddState(new GachaSceneSeqState(this, (int)SeqStateID.GachaScene, m_tutorialSeqFSM));
        m_tutorialSeqFSM.AddState(new TutorialSeqState(this, (int)SeqStateID.EndSeq, m_tutorialSeqFSM));
    }
}

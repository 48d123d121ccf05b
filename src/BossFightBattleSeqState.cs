/*
 * Starts the tutorial's final boss battle on entering the state, then waits for the tutorial
 * service's next-sequence event. Only an event whose second parameter matches this checkpoint's id
 * completes the checkpoint. The handler is removed on that match and on exit, so it acts once.
 */
using EvbeDor;

/// <summary>The boss battle of the second onboarding: it enters the battle, and its result completes the checkpoint.</summary>
public class BossFightBattleSeqState : TutorialSeqState
{
    public BossFightBattleSeqState(TutorialCPstate tutorialState, int id, InstFSMManager FSM) : base(tutorialState, id, FSM)
    {
    }

    public override void onEnterState()
    {
        base.onEnterState();
        TutorialService.OnTriggerNextSequenceEvent += OnBattleResult;
        GameUtility.GetFinalBossBattleForTutorial();
        Service.Get<SceneService>().EnterBattleScene(false);
    }

    public override void onExitState()
    {
        TutorialService.OnTriggerNextSequenceEvent -= OnBattleResult;
    }

    private void OnBattleResult(object[] param)
    {
        // param[1] must hold a boxed int, or the cast throws.
        if ((int)param[1] == m_tutorialState.GetId())
        {
            TutorialService.OnTriggerNextSequenceEvent -= OnBattleResult;
            m_tutorialState.compCheckPoint();
        }
    }
}

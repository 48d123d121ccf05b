/// <summary>
/// The scripted boss fight that opens the tutorial: it enters the boss battle, and its result leads back to the
/// setting up checkpoint, which goes on with the character's wake-up.
/// </summary>
public class HardTutorialCPState : TutorialCPstate
{
    public HardTutorialCPState(int id, InstFSMManager FSM) : base(id, FSM)
    {
    }

    public override void onEnterState()
    {
        base.onEnterState();
        TutorialService.OnTriggerNextSequenceEvent += ActivateTriggerPoint;
        GameUtility.GetFinalBossBattleForTutorial();
        EvbeDor.Service.Get<SceneService>().EnterBattleScene(false);
    }

    private void ActivateTriggerPoint(object[] param)
    {
        if ((int)param[1] == GetId())
        {
            TutorialService.OnTriggerNextSequenceEvent -= ActivateTriggerPoint;
            EndState();
        }
    }

    public override void EndState()
    {
        m_FSM.ChangeState((int)FSM.CPState.SettingUp);
    }

    /// <summary>No sequence of its own.</summary>
    protected override void defineSequence()
    {
        m_tutorialSeqFSM = new InstFSMManager();
    }
}

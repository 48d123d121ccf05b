/// <summary>
/// Where the tutorial waits between checkpoints: a finished Incarnam coaching goes on to the registration gacha,
/// and the features' checkpoints are entered from here when their features open.
/// </summary>
public class PreventExitCPState : TutorialCPstate
{
    public PreventExitCPState(int id, InstFSMManager FSM) : base(id, FSM)
    {
    }

    public override void onEnterState()
    {
        base.onEnterState();
        TutorialService tutorial = EvbeDor.Service.Get<TutorialService>();
        if (tutorial.IsTriggerPointCompleted((int)TriggerPointType.TUT_INCARNAM_5)
            && GameUtility.GetGamePlayer().GetSetting(GameConstant.KEY_TUTORIAL_REG_GACHA_CLAIM) != 1)
        {
            m_FSM.ChangeState((int)TutorialCPStateID.RegGachaCheckpoint);
        }
    }

    /// <summary>No sequence of its own.</summary>
    protected override void defineSequence()
    {
        m_tutorialSeqFSM = new InstFSMManager();
    }
}

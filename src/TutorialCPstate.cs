/// <summary>
/// Base for tutorial checkpoints, each owning an inner sequence machine. Entering records the step
/// on the player and enables touch, and exiting reports the current sequence id to analytics.
/// </summary>
public class TutorialCPstate : InstFiniteState
{
	protected InstFSMManager m_tutorialSeqFSM;

	public TutorialSeqState getCurSeq
	{
		get
		{
			return (TutorialSeqState)this.m_tutorialSeqFSM.GetCurrentState();
		}
	}

	public int getPrevSeqID
	{
		get
		{
			return this.m_tutorialSeqFSM.GetPreviousStateId();
		}
	}

	public TutorialCPstate(int id, InstFSMManager FSM) : base(id, FSM)
	{
		// Runs subclass overrides before their constructor bodies, which is where they create
		// m_tutorialSeqFSM.
		this.defineSequence();
	}

	public override void onEnterState()
	{
		GameUtility.GetGamePlayer().TutorialStepCompleted(this.GetId());
		EvbeDor.Service.Get<TutorialService>().EnableTouch(true);
	}

	public override void onExitState()
	{
		if (this.m_tutorialSeqFSM != null)
		{
			AnalyticsManager.trackTutorial(this.GetId(), this.m_tutorialSeqFSM.GetCurrentStateId());
		}
	}

	public void compCheckPoint()
	{
		this.EndState();
	}

	protected virtual void defineSequence()
	{
	}
}

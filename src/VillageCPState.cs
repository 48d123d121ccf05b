/// <summary>
/// Village checkpoint whose sequence starts at the resource-collection state on entry and is sent
/// to EndSeq on exit, after the base reports the current sequence id to analytics.
/// </summary>
public class VillageCPState : TutorialCPstate
{
	public enum SeqStateID
	{
		TownEnteredSeq,
		ApothecaryEnteredSeq,
		EndSeq
	}

	public VillageCPState(int id, InstFSMManager FSM) : base(id, FSM)
	{
	}

	public override void onEnterState()
	{
		base.onEnterState();
		this.m_tutorialSeqFSM.ChangeState((int)SeqStateID.TownEnteredSeq);
	}

	public override void onExitState()
	{
		base.onExitState();
		this.m_tutorialSeqFSM.ChangeState((int)SeqStateID.EndSeq);
	}

	public override void EndState()
	{
		// Unlike the trigger checkpoints, ending here neither runs the exit steps nor changes the
		// outer machine; it only hands completion to TutorialService.
		EvbeDor.Service.Get<TutorialService>().CompleteVillageTutorial();
	}

	private void OnSceneLoaded(object[] param)
	{
	}

	protected override void defineSequence()
	{
		this.m_tutorialSeqFSM = new InstFSMManager();
		this.m_tutorialSeqFSM.AddState(new ResourceCollectionSeqState(this, (int)SeqStateID.TownEnteredSeq, this.m_tutorialSeqFSM));
		this.m_tutorialSeqFSM.AddState(new ApothecarySeqState(this, (int)SeqStateID.ApothecaryEnteredSeq, this.m_tutorialSeqFSM));
		this.m_tutorialSeqFSM.AddState(new TutorialSeqState(this, (int)SeqStateID.EndSeq, this.m_tutorialSeqFSM));
	}
}

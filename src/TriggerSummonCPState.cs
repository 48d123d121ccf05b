/// <summary>
/// Tutorial checkpoint that waits for a trigger event and then plays the unit-summon lesson in its
/// own sequence machine. Entering subscribes two handlers, and each removes itself before acting.
/// ActivateTriggerPoint moves to UnitSummon when the event carries this checkpoint's id and a
/// TRIGGER or DEBUG_CONSOLE type. OnMainSceneLoadFinish jumps to UnitSummon after a scene load when
/// the player's last completed sub-checkpoint is UnitSummon (2) and the sequence is elsewhere; it
/// also drops the trigger handler so the lesson is not started twice. EndState runs the exit steps,
/// saves the TriggerSummon trigger point and moves the outer machine to PreventExit.
/// </summary>
public class TriggerSummonCPState : TutorialCPstate
{
	public enum SeqStateID
	{
		BattleReward,
		IncarnamEndSeqState,
		UnitSummon,
		EndSeq,
		MAX
	}

	public TriggerSummonCPState(int id, InstFSMManager FSM) : base(id, FSM)
	{
	}

	public override void onEnterState()
	{
		base.onEnterState();
		D.Warn("[UnitSummonCPstate] -  UnitSummonCPstate checkpoint state!");
		TutorialService.OnTriggerNextSequenceEvent += ActivateTriggerPoint;
		SceneService.OnPostSceneLoaded += OnMainSceneLoadFinish;
	}

	/// <summary>A lesson left half-way by a restart is played again from its start, as the other checkpoints resume theirs.</summary>
	private void OnMainSceneLoadFinish(object[] param)
	{
		SceneService.OnPostSceneLoaded -= OnMainSceneLoadFinish;
		if (GameUtility.GetGamePlayer().GetLastCompletedTutorialSubCheckpoint() == (int)SeqStateID.UnitSummon && this.m_tutorialSeqFSM.GetCurrentStateId() != (int)SeqStateID.UnitSummon)
		{
			TutorialService.OnTriggerNextSequenceEvent -= ActivateTriggerPoint;
			this.m_tutorialSeqFSM.ChangeState((int)SeqStateID.UnitSummon);
		}
	}

	public override void onExitState()
	{
		base.onExitState();
		TutorialService.OnTriggerNextSequenceEvent -= ActivateTriggerPoint;
		SceneService.OnPostSceneLoaded -= OnMainSceneLoadFinish;
		this.m_tutorialSeqFSM.ChangeState((int)SeqStateID.EndSeq);
	}

	public override void EndState()
	{
		this.onExitState();
		EvbeDor.Service.Get<TutorialService>().SaveTriggerPointState((int)TutorialCPStateID.TriggerSummon);
		base.m_FSM.ChangeState((int)FSM.CPState.PreventExit);
	}

	private void ActivateTriggerPoint(object[] param)
	{
		TutorialService.OnTriggerNextSequenceEvent -= ActivateTriggerPoint;
		TriggerPointType triggerPointType = (TriggerPointType)((int)param[0]);
		int callBackCP = (int)param[1];
		D.Error("Activitating trigger point!");
		if (callBackCP != this.GetId())
		{
			return;
		}
		if (triggerPointType == TriggerPointType.DEBUG_CONSOLE || triggerPointType == TriggerPointType.TRIGGER)
		{
			this.m_tutorialSeqFSM.ChangeState((int)SeqStateID.UnitSummon);
		}
	}

	protected override void defineSequence()
	{
		this.m_tutorialSeqFSM = new InstFSMManager();
		this.m_tutorialSeqFSM.AddState(new UnitSummonSeqState(this, (int)SeqStateID.UnitSummon, this.m_tutorialSeqFSM));
		this.m_tutorialSeqFSM.AddState(new TutorialSeqState(this, (int)SeqStateID.EndSeq, this.m_tutorialSeqFSM));
	}
}

/// <summary>
/// Vortex tutorial checkpoint that, after entry, listens for one trigger event and one scene load.
/// A TRIGGER or DEBUG_CONSOLE event for this checkpoint runs the vortex lesson, and any other type
/// for it runs the battle-reward lesson. A scene load resumes the vortex lesson from a recorded
/// sub-checkpoint unless that trigger point is already saved as completed. EndState exits, saves
/// the VortexTrigger trigger point and moves the outer machine to PreventExit.
/// </summary>
public class VortexTriggerCPState : TutorialCPstate
{
	public enum SeqStateID
	{
		BattleReward,
		TriggerVortex,
		EndSeq,
		MAX
	}

	public VortexTriggerCPState(int id, InstFSMManager FSM) : base(id, FSM)
	{
	}

	public override void onEnterState()
	{
		base.onEnterState();
		D.Warn("[VortexTriggerCPState] -  Vortex checkpoint state!");
		TutorialService.OnTriggerNextSequenceEvent += ActivateTriggerPoint;
		SceneService.OnPostSceneLoaded += OnMainSceneLoadFinish;
	}

	private void EnterLastSubCheckpoint()
	{
		int lastCompletedTutorialSubCheckpoint = GameUtility.GetGamePlayer().GetLastCompletedTutorialSubCheckpoint();
		// Skips when no sub-checkpoint is recorded (-1), the current sequence already has that id,
		// or EndState has saved the trigger point. Any other recorded value, e.g. 0 with no
		// current sequence, jumps to TriggerVortex.
		if (lastCompletedTutorialSubCheckpoint == -1 || (this.getCurSeq != null && this.getCurSeq.GetId() == lastCompletedTutorialSubCheckpoint) || EvbeDor.Service.Get<TutorialService>().IsTriggerPointCompleted((int)TutorialCPStateID.VortexTrigger))
		{
			return;
		}
		TutorialService.OnTriggerNextSequenceEvent -= ActivateTriggerPoint;
		D.Warn("[VortexTriggerCPState] EnterLastSubCheckPoint: " + (int)SeqStateID.TriggerVortex);
		this.m_tutorialSeqFSM.ChangeState((int)SeqStateID.TriggerVortex);
	}

	private void OnMainSceneLoadFinish(object[] param)
	{
		SceneService.OnPostSceneLoaded -= OnMainSceneLoadFinish;
		this.EnterLastSubCheckpoint();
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
		EvbeDor.Service.Get<TutorialService>().SaveTriggerPointState((int)TutorialCPStateID.VortexTrigger);
		base.m_FSM.ChangeState((int)FSM.CPState.PreventExit);
	}

	private void ActivateTriggerPoint(object[] param)
	{
		TutorialService.OnTriggerNextSequenceEvent -= ActivateTriggerPoint;
		// Also drops the scene-load handler, so a trigger arriving first cancels the resume; both
		// removals happen before the id check.
		SceneService.OnPostSceneLoaded -= OnMainSceneLoadFinish;
		TriggerPointType triggerPointType = (TriggerPointType)((int)param[0]);
		int callBackCP = (int)param[1];
		if (callBackCP != this.GetId())
		{
			return;
		}
		if (triggerPointType == TriggerPointType.DEBUG_CONSOLE || triggerPointType == TriggerPointType.TRIGGER)
		{
			// Re-entering TriggerVortex is skipped when it is already running; a null current
			// sequence counts as not running.
			if (this.getCurSeq == null)
			{
				this.m_tutorialSeqFSM.ChangeState((int)SeqStateID.TriggerVortex);
			}
			else if (this.getCurSeq.GetId() != (int)SeqStateID.TriggerVortex)
			{
				this.m_tutorialSeqFSM.ChangeState((int)SeqStateID.TriggerVortex);
			}
		}
		else
		{
			this.m_tutorialSeqFSM.ChangeState((int)SeqStateID.BattleReward);
		}
	}

	protected override void defineSequence()
	{
		this.m_tutorialSeqFSM = new InstFSMManager();
		this.m_tutorialSeqFSM.AddState(new BattleRewardSeqState(this, (int)SeqStateID.BattleReward, this.m_tutorialSeqFSM));
		this.m_tutorialSeqFSM.AddState(new VortexSeqState(this, (int)SeqStateID.TriggerVortex, this.m_tutorialSeqFSM));
		this.m_tutorialSeqFSM.AddState(new TutorialSeqState(this, (int)SeqStateID.EndSeq, this.m_tutorialSeqFSM));
	}
}

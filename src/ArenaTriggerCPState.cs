/*
 * Runs the arena checkpoint of the tutorial. On entry it subscribes to the tutorial service's
 * next-sequence event and the scene service's post-load event, and each handler removes itself on
 * its first call. A trigger event for this checkpoint's id moves the inner sequence machine to the
 * arena step unless it is already there, and any other trigger type moves it to the battle reward
 * step. After a scene load, a saved sub-checkpoint can jump straight to the arena step, and ending
 * saves the arena trigger point and hands the outer machine to the in-game state.
 */
using EvbeDor;
using Lang;
using UnityEngine;

public class ArenaTriggerCPState : TutorialCPstate
{
    /// <summary>
    /// Ids of the inner sequence states; defineSequence registers one state for each value before
    /// MAX under the same number.
    /// </summary>
    public enum SeqStateID
    {
        BattleReward,
        ArenaTrigger,
        EndSeq,
        MAX
    };

    public ArenaTriggerCPState(int id, InstFSMManager FSM) : base(id, FSM) { }

    public override void onEnterState()
    {
        base.onEnterState();
        D.Warn("[ArenaTriggerCPState] -  Arena checkpoint state!");
        TutorialService.OnTriggerNextSequenceEvent += this.ActivateTriggerPoint;
        SceneService.OnPostSceneLoaded += this.OnMainSceneLoadFinish;
    }

    private void EnterLastSubCheckpoint()
    {
        // Send user to the last completed tutorial CP if it wasn't equal to current CP
        int seqStateID = GameUtility.GetGamePlayer().GetLastCompletedTutorialSubCheckpoint();
        // The early return covers three cases: no saved sub-checkpoint (-1), the saved id is
        // already the current sequence, or the arena trigger point is already completed. In every
        // other case the jump goes to ArenaTrigger, whatever the saved id is.
        if ((seqStateID == -1) ||
            (getCurSeq != null) && (getCurSeq.GetId() == seqStateID) ||
            EvbeDor.Service.Get<TutorialService>().IsTriggerPointCompleted((int)TutorialPoint.ARENA_TRIGGER))
        {
            return;
        }
        // Detaching here means a later trigger event can no longer switch the sequence after this
        // jump.
        TutorialService.OnTriggerNextSequenceEvent -= this.ActivateTriggerPoint;
        D.Warn("[ArenaTriggerCPState] EnterLastSubCheckPoint: " + ((int)SeqStateID.ArenaTrigger));
        m_tutorialSeqFSM.ChangeState((int)SeqStateID.ArenaTrigger);
    }

    private void OnMainSceneLoadFinish(System.Object[] param)
    {
        // Removed first, so only the first scene load after entering this state runs the check.
        SceneService.OnPostSceneLoaded -= this.OnMainSceneLoadFinish;
        EnterLastSubCheckpoint();
    }

    public override void onExitState()
    {
        base.onExitState();
        // Both handlers are detached again because either may not have fired yet; removing a
        // handler that is not attached leaves a C# event unchanged.
        TutorialService.OnTriggerNextSequenceEvent -= this.ActivateTriggerPoint;
        SceneService.OnPostSceneLoaded -= this.OnMainSceneLoadFinish;
        m_tutorialSeqFSM.ChangeState((int)SeqStateID.EndSeq);
    }

    public override void EndState()
    {
        // onExitState runs first, so both handlers are detached and the sequence sits at EndSeq
        // before the save and the outer transition.
        onExitState();
        Service.Get<TutorialService>().SaveTriggerPointState((int)TutorialPoint.ARENA_TRIGGER);
        EvbeDor.Service.Get<TutorialService>().StopAllCoroutines();
        m_FSM.ChangeState((int)FSMTutorialService.CPStateID.InGGame);
    }
    
    private void ActivateTriggerPoint(System.Object[] param)
    {
        // The handler detaches itself even when the event is for another checkpoint and it returns
        // early, so a later event for this checkpoint is not heard.
        TutorialService.OnTriggerNextSequenceEvent -= this.ActivateTriggerPoint;
        
        // The casts expect the trigger type at index 0 and the checkpoint id at index 1 of param.
        TriggerPointType type = (TriggerPointType)param[0];
        int cpID = (int) param[1];

        if (cpID != GetId())
            return;

        if (type == TriggerPointType.DEBUG_CONSOLE || type == TriggerPointType.TRIGGER)
        {
            // A null current sequence also enters ArenaTrigger; only an ArenaTrigger that is
            // already current is left alone.
            if (getCurSeq==null)
            {
                m_tutorialSeqFSM.ChangeState((int)SeqStateID.ArenaTrigger);
            }
            else if(getCurSeq.GetId() != (int)SeqStateID.ArenaTrigger)
            {
                m_tutorialSeqFSM.ChangeState((int)SeqStateID.ArenaTrigger);
            }
        }

        else
        {
            m_tutorialSeqFSM.ChangeState((int)SeqStateID.BattleReward);
        }

    }

    /// <summary>
    /// Builds the inner machine with one state per SeqStateID value before MAX, each given this
    /// checkpoint as owner.
    /// </summary>
    protected override void defineSequence()
    {
        m_tutorialSeqFSM = new InstFSMManager();
        m_tutorialSeqFSM.AddState(new BattleRewardSeqState(this, (int)SeqStateID.BattleReward, m_tutorialSeqFSM));
        m_tutorialSeqFSM.AddState(new ArenaSeqState(this, (int)SeqStateID.ArenaTrigger, m_tutorialSeqFSM));
        m_tutorialSeqFSM.AddState(new TutorialSeqState(this, (int)SeqStateID.EndSeq, m_tutorialSeqFSM));
    }
}

using UnityEngine;

/// <summary>
/// Checkpoint for the heroic dungeon trigger point. Its only guided step is the battle reward.
/// </summary>
public class HeroicDungeonTriggerCPState : TutorialCPstate {
    
    public enum SeqStateID {
        BattleReward = 0,
        EndSeq,
        MAX
    };

    public HeroicDungeonTriggerCPState(int id, InstFSMManager FSM) : base(id, FSM) {

    }

    public override void onEnterState() {
        base.onEnterState();

        D.Warn("[HeroicDungeonTriggerCPState] -  Arena checkpoint state!");

        // Both handlers are attached on entry. A trigger event detaches both, a scene load its own
        // handler, and the exit both.
        TutorialService.OnTriggerNextSequenceEvent += ActivateTriggerPoint;
        SceneService.OnPostSceneLoaded += OnMainSceneLoadFinish;
    }

    /// <summary>
    /// Same guards as the other checkpoints: -1 means no sub checkpoint was recorded. When a resume
    /// applies, the battle reward it was left at is gone, so it ends the checkpoint as that reward's
    /// end does.
    /// </summary>
    private void EnterLastSubCheckpoint() {
        int lastTutSubCheck = GameUtility.GetGamePlayer().GetLastCompletedTutorialSubCheckpoint();

        if ( lastTutSubCheck == -1 || 
             ( getCurSeq != null && getCurSeq.GetId() == lastTutSubCheck ) ||
             EvbeDor.Service.Get<TutorialService>().IsTriggerPointCompleted( (int)TriggerPointType.TUT_HEROIC_DUNGEON )  ) {
            return;
        }

        TutorialService.OnTriggerNextSequenceEvent -= ActivateTriggerPoint;
        compCheckPoint();
    }

    private void OnMainSceneLoadFinish(object[] param) {
        SceneService.OnPostSceneLoaded -= OnMainSceneLoadFinish;

        EnterLastSubCheckpoint();
    }

    public override void onExitState() {
        base.onExitState();
        TutorialService.OnTriggerNextSequenceEvent -= ActivateTriggerPoint;
        SceneService.OnPostSceneLoaded -= OnMainSceneLoadFinish;

        // Moving to EndSeq closes whichever sequence state is active.
        m_tutorialSeqFSM.ChangeState( (int)SeqStateID.EndSeq );
    }

    /// <summary>
    /// The inner sequence is closed first, then the trigger point is saved, then the outer machine
    /// moves to PreventExit.
    /// </summary>
    public override void  EndState() {
        onExitState();

        EvbeDor.Service.Get<TutorialService>().SaveTriggerPointState((int)TriggerPointType.TUT_HEROIC_DUNGEON);
        m_FSM.ChangeState( (int)FSM.CPState.PreventExit );
    }


    #region Button Callbacks
    private void ActivateTriggerPoint(object[] param) {
        TutorialService.OnTriggerNextSequenceEvent -= ActivateTriggerPoint;
        SceneService.OnPostSceneLoaded -= OnMainSceneLoadFinish;

        // param[0] is the trigger point type and param[1] is the target checkpoint id, both as
        // boxed ints.
        TriggerPointType triggerPoint = (TriggerPointType)(int)param[0];
        int callBackCP = (int)param[1];

        // Both handlers are already detached at this point, even when the event targets another
        // checkpoint.
        if ( callBackCP != GetId() ) {
            return;
        }

        // Only other trigger point types start the battle reward.
        if ( triggerPoint == TriggerPointType.DEBUG_CONSOLE || triggerPoint == TriggerPointType.TRIGGER ) {
           //Nothing. MainScreen is already spawned!
        }
        else {
            m_tutorialSeqFSM.ChangeState( (int)SeqStateID.BattleReward );
        }
    }
    #endregion //Button Callbacks


    #region Private Methods
    /// <summary>
    /// States are registered under their SeqStateID values.
    /// </summary>
    protected override void defineSequence() {
        m_tutorialSeqFSM = new InstFSMManager();
        m_tutorialSeqFSM.AddState( new BattleRewardSeqState(this, (int)SeqStateID.BattleReward, m_tutorialSeqFSM) );
        m_tutorialSeqFSM.AddState( new TutorialSeqState(this, (int)SeqStateID.EndSeq, m_tutorialSeqFSM) );
    }
    #endregion //Private Methods
}

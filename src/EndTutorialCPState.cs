/*
 * Plays a closing story-telling popup and completes the checkpoint once it is finished. If the
 * previous checkpoint was GobultGame the popup loads at once; otherwise it waits for the next
 * scene load. The popup's finish event calls onActionFin, which detaches itself and completes the
 * checkpoint, and EndState moves the outer machine to class selection.
 */
using System;
using EvbeDor;
using Lang;
using UnityEngine;

public class EndTutorialCPState : TutorialCPstate
{
    public enum SeqStateID
    {
        EndTutoSeq,

        MAX
    };

    public EndTutorialCPState(int id, InstFSMManager FSM) : base(id, FSM) { }

    protected void onActionFin(System.Object[] param)
    {
        StoryTellingHandler.OnStoryTellingIsFin -= onActionFin;
        compCheckPoint();
    }

    public override void onEnterState()
    {
        int prevCPStateID = EvbeDor.Service.Get<TutorialService>().getPrevTutoCPID;
        D.Warn("[EndTutorialCPState]: "+prevCPStateID);
        base.onEnterState();
        if (prevCPStateID == (int)FSMTutorialService.CPStateID.GobultGame)
        {
            LoadEndTutorialStoryTelling();
        }
        else
        {
            SceneService.OnPostSceneLoaded += HandleOnPostSceneLoaded;
        }
    }

    void HandleOnPostSceneLoaded(object[] param)
    {
        // Detached first, so only one scene load shows the popup.
        SceneService.OnPostSceneLoaded -= HandleOnPostSceneLoaded;
        LoadEndTutorialStoryTelling();
    }

    void LoadEndTutorialStoryTelling()
    {
        // Plays when the player's save holds a checkpoint before this one, as it does once the
        // tutorial has begun.
        if (EvbeDor.Service.Get<TutorialService>().getPrevTutoCPID > 0)
        {
            EvbeDor.Service.Get<PopupService>().ShowStoryTellingLayer("NPC_0002", "TUTORIAL_TEXT_0014", true);
            // Subscribed only when the popup is shown; if the check above fails, no finish event
            // is awaited and the checkpoint is not completed from here.
            StoryTellingHandler.OnStoryTellingIsFin += onActionFin;
        }
    }

    public override void EndState()
    {
        m_FSM.ChangeState((int)FSMTutorialService.CPStateID.ClassSelect);
    }

    public override void onExitState()
    {
        base.onExitState();
    }

    protected override void defineSequence()
    {
        m_tutorialSeqFSM = new InstFSMManager();
        m_tutorialSeqFSM.AddState(new TutorialSeqState(this, (int)SeqStateID.EndTutoSeq, m_tutorialSeqFSM));
    }
}

/*
 * Runs the tutorial step after a battle. It fades out the fade popup, plays a timed black-layer
 * text sequence, shows one story panel, then loads the main screen and completes the checkpoint
 * once the player finishes the panel. Control runs through coroutines chained on TutorialService,
 * then through events: onActionFin is hooked to the story end, and OnSceneLoaded is hooked to the
 * post-load event. onActionFin switches on the ID recorded by setAction, which is WakeupPopup when
 * the story ends.
 */
using UnityEngine;
using System.Collections;
using EvbeDor;
using UnityExtensions;

public class SelectCharacterSeqState : TutorialSeqState
{
    public enum ActionID
    {
        WakeupPopup,
        DoWakeUp,
        EnterScene,
        DoNothing
    }

    public SelectCharacterSeqState(TutorialCPstate tutorialState, int id, InstFSMManager FSM)
        : base(tutorialState, id, FSM)
    {}

    public override void onEnterState()
    {
        base.onEnterState();
        DoEnterScene();
    }

    public override void onExitState()
    {
        base.onExitState();
    }

    public override void EndState()
    {
        base.EndState();
        // Called here from OnSceneLoaded, so the checkpoint completes only after the main screen
        // has loaded.
        m_tutorialState.compCheckPoint();
    }

    private void CleanUpPreviousAction()
    {
        // Unhooks this state's handler, whatever other listeners are attached.
        if (ProjectCollisionBox.OnClicked != null && ProjectCollisionBox.OnClicked.GetInvocationList().Length >= 1) {
            Service.Get<PopupService>().DestroyTutorialArrowLayer(true);
            ProjectCollisionBox.OnClicked -= onActionFin;
        }
        if (StoryTellingHandler.OnStoryTellingIsFin != null && StoryTellingHandler.OnStoryTellingIsFin.GetInvocationList().Length >= 1)
        {
            StoryTellingHandler.OnStoryTellingIsFin -= onActionFin;
        }
    }
    
    protected override void onActionFin(object[] param)
    {
        CleanUpPreviousAction();

        switch ((ActionID)getCurrentActionID)
        {
            // Only WakeupPopup leads anywhere; any other current ID just unhooks the handlers.
            case ActionID.WakeupPopup:
                LoadMainScreenScene();
                break;
        }
    }

    private void OnSceneLoaded(object[] param)
    {
        // Unhooks itself first so a later scene load does not end this state again.
        SceneService.OnPostSceneLoaded -= OnSceneLoaded;
        EndState();
    }

    private void DoEnterScene()
    {   
        Service.Get<TutorialService>().StartTask(DoStartTutorial());
    }

    private IEnumerator DoStartTutorial()
    {
        yield return Service.Get<TutorialService>().StartTask(DoBattleTutorialEndFadeOut()).UntilDone;
    }

    private void LoadMainScreenScene()
    {
        Service.Get<SceneService>().EnterMainScreen(false);
        SceneService.OnPostSceneLoaded += OnSceneLoaded;
    }

    private IEnumerator DoBattleTutorialEndFadeOut()
    {
        yield return Service.Get<TutorialService>().StartTask(Service.Get<PopupService>().FadePopup.FadeOutCoroutine()).UntilDone;
        // Started but not awaited, so this task ends once the fade-out is done while the wake-up
        // sequence runs on its own.
        Service.Get<TutorialService>().StartCoroutine(DoWakeupPopup());
    }
    
    private IEnumerator DoStoryTelling(int actionID, string enumActor, string enumText, bool isLeft)
    {
        Service.Get<TutorialService>().ShowActionCollider();
        yield return new WaitForSeconds(0.8f);
        // Set again just before the panel shows, which leaves both the current and previous IDs at
        // WakeupPopup.
        setAction(actionID);
        Service.Get<PopupService>().ShowStoryTellingLayer(enumActor, enumText, isLeft);
        StoryTellingHandler.OnStoryTellingIsFin += onActionFin;
    }

    private IEnumerator DoWakeupPopup()
    {
        setAction((int)ActionID.WakeupPopup);
        Service.Get<PopupService>().ShowTutorialBlackLayer();
        BlackTutorialLayerHandler blackTutorialLayer = GameObject.FindObjectOfType<BlackTutorialLayerHandler>();
        // With an m_animationDuration of 1 second, the first text shows for 1 second and the
        // second for 3, so the layer closes about 4 seconds after it opens; the story panel
        // appears 0.8 seconds after that.
        yield return new WaitForSeconds(blackTutorialLayer.m_animationDuration);
        blackTutorialLayer.HideWakeupText();
        blackTutorialLayer.DoWabbitTextAnimation();
        yield return new WaitForSeconds(blackTutorialLayer.m_animationDuration * 3);
        blackTutorialLayer.HideWabbitText();
        Service.Get<PopupService>().CloseLayer("BlackTutorialLayer");
        yield return Service.Get<TutorialService>().StartTask(DoStoryTelling((int)ActionID.WakeupPopup, "NPC_0002", "TUTORIAL_TEXT_0001", true)).UntilDone;
    }
}

/*
 * Runs one tutorial step for a feature. Entering the state shows a story with the subclass's text
 * key. When the story ends, the step looks for the feature's screen handler of type THandler,
 * retrying through a TutorialService coroutine until one exists, and then shows an arrow on the
 * button the subclass returns. The next click that ProjectCollisionBox reports removes the arrow
 * and completes the tutorial checkpoint. Each event handler unsubscribes itself before it acts,
 * and leaving the state unsubscribes both, so no handler fires after exit.
 */
using EvbeDor;
using UnityEngine;

/// <summary>
/// A feature's introduction: a story, then an arrow on the feature's button once its screen is there; the tap
/// completes the checkpoint.
/// </summary>
public abstract class FeatureIntroSeqState<THandler> : TutorialSeqState where THandler : MonoBehaviour
{
    /// <summary>
    /// Text key of the story; each subclass passes its own fixed key through the constructor.
    /// </summary>
    private readonly string m_storyKey;

    protected FeatureIntroSeqState(TutorialCPstate tutorialState, int id, InstFSMManager FSM, string storyKey) : base(tutorialState, id, FSM)
    {
        m_storyKey = storyKey;
    }

    /// <summary>The button of the feature on its screen.</summary>
    protected abstract GameObject FeatureButton(THandler handler);

    public override void onEnterState()
    {
        base.onEnterState();
        Service.Get<PopupService>().ShowStoryTellingLayer("NPC_0002", m_storyKey, true);
        // Subscribed after the layer is shown; OnStoryFinished removes itself, so the story's end
        // starts the indication only once.
        StoryTellingHandler.OnStoryTellingIsFin += OnStoryFinished;
    }

    public override void onExitState()
    {
        // Both events are removed here because the state can be left before the story ends or
        // before the click; removing a handler that was never added does nothing.
        StoryTellingHandler.OnStoryTellingIsFin -= OnStoryFinished;
        ProjectCollisionBox.OnClicked -= onActionFin;
        // Ends a handler wait still pending from DoIndicateFeature, together with every other
        // coroutine running on TutorialService.
        Service.Get<TutorialService>().StopAllCoroutines();
    }

    private void OnStoryFinished(object[] param)
    {
        // Removed first, so the end of a later story does not start the indication again.
        StoryTellingHandler.OnStoryTellingIsFin -= OnStoryFinished;
        DoIndicateFeature();
    }

    private void DoIndicateFeature()
    {
        // Null while no active object of the handler type is in the scene, such as before the
        // feature's screen has loaded.
        THandler handler = Object.FindObjectOfType<THandler>();
        if (handler == null)
        {
            // The wait's callback calls DoIndicateFeature again, which repeats the lookup; the
            // arrow and the click subscription only happen once a handler is found.
            Service.Get<TutorialService>().StartCoroutine(DoWaitTillFindSelectedType<THandler>(action => DoIndicateFeature()));
            return;
        }
        Service.Get<PopupService>().ShowTutorialArrowLayer(FeatureButton(handler));
        // Subscribed only after the arrow is shown, so clicks made during the story do not
        // complete the step.
        ProjectCollisionBox.OnClicked += onActionFin;
    }

    protected override void onActionFin(object[] param)
    {
        // Unsubscribed first, so a second click cannot complete the checkpoint twice.
        ProjectCollisionBox.OnClicked -= onActionFin;
        Service.Get<PopupService>().DestroyTutorialArrowLayer(true);
        m_tutorialState.compCheckPoint();
    }
}

/// <summary>Introduces the arena from its button on the main screen.</summary>
public class ArenaSeqState : FeatureIntroSeqState<MainScreenSceneHandler>
{
    /// <summary>
    /// Shares the main screen handler with VortexSeqState; only the text key and the returned
    /// button differ.
    /// </summary>
    public ArenaSeqState(TutorialCPstate tutorialState, int id, InstFSMManager FSM) : base(tutorialState, id, FSM, "ARENA_INTRO_TUTORIAL_TEXT")
    {
    }

    protected override GameObject FeatureButton(MainScreenSceneHandler handler)
    {
        return handler.GetArenaButton;
    }
}

/// <summary>Introduces the vortex from its button on the main screen.</summary>
public class VortexSeqState : FeatureIntroSeqState<MainScreenSceneHandler>
{
    public VortexSeqState(TutorialCPstate tutorialState, int id, InstFSMManager FSM) : base(tutorialState, id, FSM, "VORTEX_INTRO_TUTORIAL_TEXT")
    {
    }

    protected override GameObject FeatureButton(MainScreenSceneHandler handler)
    {
        return handler.GetVortexButton;
    }
}

/// <summary>Introduces the village's apothecary.</summary>
public class ApothecarySeqState : FeatureIntroSeqState<VillageUIHandler>
{
    public ApothecarySeqState(TutorialCPstate tutorialState, int id, InstFSMManager FSM) : base(tutorialState, id, FSM, "APOTHECARY_INTRO_TUTORIAL_TEXT")
    {
    }

    protected override GameObject FeatureButton(VillageUIHandler handler)
    {
        return handler.GetApothecaryButton;
    }
}

/*
 * Walks the player through a free regular summon once the gacha scene has loaded: an arrow on the
 * regular gacha's free button, then on the summon button in the popup that opens, then a wait for
 * the summon animation, then an arrow on the result's OK button, and finally the checkpoint is
 * completed. Each step subscribes onActionFin to a static click or story event. onActionFin
 * removes those subscriptions and then uses the stored action ID to pick the next step. When a
 * needed UI object is not in the scene yet, a coroutine on TutorialService waits for it and
 * re-runs the same step, and onExitState stops those coroutines.
 */
using UnityEngine;
using EvbeDor;

/// <summary>
/// 通常ガチャの紹介
/// </summary>
public class RegGachaSceneSeqState : TutorialSeqState
{
    // Update this when more actions needed
    public enum ActionID
    {
        /// <summary>
        /// Values are stored as ints through setAction and read back by onActionFin. Only
        /// indicateRegular, indicateGachaPopupSummonBtn and indicateNextBtn lead to a further step
        /// there; any other ID, DoNothing included, stops after cleanup.
        /// </summary>
        EnterSeq = 0,
        ExplainPremiumGachaIntro,
        indicateRegular,
        indicatePremium,
        indicateGachaPopupSummonBtn,
        indicateGeneralOkBtn,
        indicateNextBtn,
        DoNothing
    }

    private bool isUnitClaimed = false;

    public RegGachaSceneSeqState( TutorialCPstate tutorialState, int id, InstFSMManager FSM )
        : base( tutorialState, id, FSM )
    {
    }
    /// <summary>
    /// Touch is switched off through TutorialService on entry and switched back on only in
    /// OnGachaScreenLoaded, so it stays off until the scene-load event arrives.
    /// </summary>
    public override void onEnterState()
    {
        base.onEnterState();
        D.Warn( "RegGachaSceneSeqState.cs - REG GACHA", false );
        Service.Get<TutorialService>().EnableTouch( false );

        SceneService.OnPostSceneLoaded += OnGachaScreenLoaded;
    }

    /// <summary>
    /// Unsubscribing first means only the first scene load after entry starts the sequence; later
    /// loads do not restart it.
    /// </summary>
    private void OnGachaScreenLoaded( object[] param )
    {
        SceneService.OnPostSceneLoaded -= OnGachaScreenLoaded;
        Service.Get<TutorialService>().EnableTouch( true );
        DoIndicateRegularButton();
    }

    /// <summary>
    /// DoNothing is set before cleanup so that any onActionFin reaching this state afterwards falls
    /// through the switch. StopAllCoroutines cancels pending waits that would otherwise call a Do
    /// step after exit. It acts on every coroutine running on TutorialService, not only on those
    /// started here.
    /// </summary>
    public override void onExitState()
    {
        setAction( (int)ActionID.DoNothing );
        CleanUpPreviousAction();

        // Stop all coroutines
        Service.Get<TutorialService>().StopAllCoroutines();
    }

    /// <summary>
    /// Completes the checkpoint instead of changing this FSM's state. It is reached only from the
    /// indicateNextBtn case.
    /// </summary>
    public override void EndState()
    {
        D.Warn( "End Gacha Scene Seq State!", false );

        // Go to next CPstate
        m_tutorialState.compCheckPoint();
    }

    // Clean up previous registered action
    private void CleanUpPreviousAction()
    {
        // OnClicked is static, so the arrow layer is destroyed whenever that event has any
        // subscriber, even one added elsewhere. Removing onActionFin leaves the list unchanged
        // when it was never added.
        if (ProjectCollisionBox.OnClicked != null && ProjectCollisionBox.OnClicked.GetInvocationList().Length >= 1)
        {
            Service.Get<PopupService>().DestroyTutorialArrowLayer(true);
            ProjectCollisionBox.OnClicked -= onActionFin;
        }

        if (StoryTellingHandler.OnStoryTellingIsFin != null && StoryTellingHandler.OnStoryTellingIsFin.GetInvocationList().Length >= 1)
        {
            StoryTellingHandler.OnStoryTellingIsFin -= onActionFin;
        }
    }

    /// <summary>
    /// Cleanup runs before the switch, so the subscription that just fired and its arrow are gone
    /// before the next step adds its own. For example, a click while the action is indicateRegular
    /// removes the regular button's arrow and click handler, and then DoIndicateSummonFreeButton
    /// subscribes again.
    /// </summary>
    protected override void onActionFin( object[] param )
    {
        CleanUpPreviousAction();

        switch ((ActionID)getCurrentActionID)
        {
            case ActionID.indicateRegular:
                {
                    DoIndicateSummonFreeButton();
                    break;
                }
            case ActionID.indicateGachaPopupSummonBtn:
                {
                    DoIndicateWaitForGacha();
                    break;
                }
            case ActionID.indicateNextBtn:
                {
                    // Closing the popup layer
                    if (Service.Get<PopupService>().Blocking != null)
                    {
                        // The blocking layer is hidden only when PopupService has one; EndState
                        // runs either way.
                        Service.Get<PopupService>().Blocking.SetActive(false);
                    }
                    EndState();
                    break;
                }

        }
    }

    private void DoIndicateRegularButton()
    {
        D.Warn( "RegGachaSceneSeqState.cs - DoIndicateRegularButton", false );
        // A missing menu handler means the gacha list is not in the scene yet.
        // DoWaitTillFindSelectedType calls this method again once the type is found, so the step
        // is retried until the handler exists.
        GachaTypeMenuListHandler handler = GameObject.FindObjectOfType<GachaTypeMenuListHandler>();
        if (handler == null)
        {
            D.Warn( "RegGachaSceneSeqState.cs - DoIndicateRegularButton restarting", false );
            Service.Get<TutorialService>().StartCoroutine(DoWaitTillFindSelectedType<GachaTypeMenuListHandler>(
                delegate(object[] action)
                {
                    DoIndicateRegularButton();
                }
            ));
            return;
        }

        var createdItems = handler.createdItems;
        for (int i = 0; i < createdItems.Count; i++)
        {
            GachaTypeMenuListItem toActivate = createdItems[i].GetComponent<GachaTypeMenuListItem>();
            // Only items whose single gacha has the data ID REGULAR_GACHA_TYPE get the instruction
            // box, the arrow and the click handler. Other gacha types in the list are left
            // untouched.
            if (toActivate.getGachaToken.getSingleGacha.GachaDataID == GachaTypeMenuListItem.REGULAR_GACHA_TYPE)
            {
                Service.Get<PopupService>().ShowTutorialInstructionBox("INDICATE_REGULAR_SUMMON_INSTRUCTION_TEXT", true);
                Service.Get<PopupService>().ShowTutorialArrowLayer(toActivate.GetTutorialHonorFreeButton, ArrowDirection.DEFAULT, true);
                ProjectCollisionBox.OnClicked += onActionFin;
            }
        }
       
        // The action ID is set after the loop whether or not an item matched. onActionFin reads it
        // to move on to the summon popup.
        setAction((int)ActionID.indicateRegular);
    }

    private void DoIndicateWaitForGacha()
    {
        // No click handler is registered in this step. The action stays
        // indicateGachaPopupSummonBtn while the animation plays, and the sequence moves on only
        // when GachaUnitDetailHandler raises OnTutorialGachaAnimationFinished.
        GachaUnitDetailHandler gachaHandler = GameObject.FindObjectOfType<GachaUnitDetailHandler>();
        if (gachaHandler == null)
        {
            Service.Get<TutorialService>().StartCoroutine(DoWaitTillFindSelectedType<GachaUnitDetailHandler>(
                delegate(object[] action)
                {
                    DoIndicateWaitForGacha();
                }
            ));
            return;
        }

        GachaUnitDetailHandler.OnTutorialGachaAnimationFinished += OnFinishGacha;
    }

    private void DoIndicateSummonFreeButton()
    {
        D.Warn( "RegGachaSceneSeqState.cs - DoIndicateSummonFreeButton", false );
        GachaSummonPopup summon = GameObject.FindObjectOfType<GachaSummonPopup>();
        if (summon == null)
        {
            D.Warn( "RegGachaSceneSeqState.cs - DoIndicateSummonFreeButton restarting", false );
            Service.Get<TutorialService>().StartCoroutine(DoWaitTillFindSelectedType<GachaSummonPopup>(
                delegate(object[] action)
                {
                    DoIndicateSummonFreeButton();
                }
            ));
            return;
        }


        // The popup can be found before its summon button is available. That case is handled with
        // a one-frame wait instead of a type search.
        GameObject freeBtn = summon.GetSummonButtonForTutorial;
        if (freeBtn == null)
        {
            // The step is tried again the next frame.
            D.Error("[TUTORIAL] - RegGachaSceneSeqState.cs summon button is null, please retry!", true);
            Service.Get<TutorialService>().StartCoroutine(doWaitOneFrame(delegate(object[] action) { DoIndicateSummonFreeButton(); }));
            return;
        }

        Service.Get<PopupService>().ShowTutorialArrowLayer(freeBtn, ArrowDirection.SLANT_SLIGHTLY, true);
        ProjectCollisionBox.OnClicked += onActionFin;
        setAction((int)ActionID.indicateGachaPopupSummonBtn);
    }

    // Indicate the general ok button for the general popup after we have received our item from the gacha
    private void DoIndicateNextButton()
    {
        // Find the general popup type
        // getOkBtn is set when 'instatiate popup' is finished
        GachaUnitDetailHandler gachaUnitDetailHandler = GameObject.FindObjectOfType<GachaUnitDetailHandler>();

        // getOkBtn must already be set when this line runs. This method is reached only from
        // OnFinishGacha, after the animation-finished event.
        Service.Get<PopupService>().ShowTutorialArrowLayer(gachaUnitDetailHandler.getOkBtn, ArrowDirection.SLANT_SLIGHTLY, true);
        ProjectCollisionBox.OnClicked += onActionFin;
        setAction((int)ActionID.indicateNextBtn);
    }

    private void OnFinishGacha(object[] param)
    {
        // Events are not clean up on vulcan... for now we will just manual remove the event
        GachaUnitDetailHandler.OnTutorialGachaAnimationFinished -= OnFinishGacha;
        // The action becomes indicateNextBtn here. The click on the OK button then ends the state
        // through onActionFin.
        DoIndicateNextButton();
    }
}

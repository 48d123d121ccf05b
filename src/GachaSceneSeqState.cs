using UnityEngine;

/// <summary>
/// - Gacha Sequnce:
/// - Part I: explain premium gacha.
/// - Part II: Claim the gem freebie.
/// - Part III: Indicate user to do gacha.
/// - Part IV: Wait for the gacha animation to finish.
/// - Part V: Indicate user to press the next button.
/// 
/// - Note:
/// - (1) Gacha scene also might be called in mainscene.
/// - (2) Therefore, this script only do things when the user is in gacha scene.
/// - (3) And the tutorial state will be postopnded until user get to gacha scene.
/// </summary>
public class GachaSceneSeqState : TutorialSeqState
{
	/// <summary>
	/// The numeric value of each action is what setAction stores and onActionFin switches on, so
	/// members can only be appended safely.
	/// </summary>
	public enum ActionID
	{
		EnterSeq = 0,
		ExplainPremiumGachaIntro,
		indicatePremium,
		indicateGachaPopupSummonBtn,
		indicateGeneralOkBtn,
		indicateNextBtn,
		DoNothing,
	}

	private bool isUnitClaimed = false;

	public GachaSceneSeqState( TutorialCPstate tutorialState, int id, InstFSMManager FSM ) :
	base ( tutorialState, id, FSM )
	{ }

	public override void onEnterState()
	{
		base.onEnterState();
		D.Warn("[GachaSceneSeqState]");

		/* Check which prompt to call based on the scene user is in */
		SceneService __sceneService = EvbeDor.Service.Get<SceneService>();
		// The intro waits for the next scene load when the player is in the main scene, and runs
		// at once everywhere else.
		if(__sceneService.IsMainScene() )
		{
			/* Part I: call action to wait for gacha screen to show up	   */
			EvbeDor.Service.Get<TutorialService>().EnableTouch(false);
			// This unsubscribes itself on the first post-load event, whatever scene that load
			// brought up.
			SceneService.OnPostSceneLoaded += OnGachaScreenLoaded;
		}
		else
		{
			/* Part II: call action to go through story telling and help user get to gacha */
			ExplainPremiumGachaIntro();
		}
	}

	/* Called when gacha screen is showing up */
	private void OnGachaScreenLoaded( params object[] param )
	{
		// Unsubscribe before anything else so a later scene load cannot restart the intro.
		SceneService.OnPostSceneLoaded -= OnGachaScreenLoaded;
		EvbeDor.Service.Get<TutorialService>().EnableTouch(true);
		ExplainPremiumGachaIntro();
	}

	public override void onExitState()
	{
		// Setting DoNothing first means a click or story callback that still arrives falls through
		// every case in onActionFin.
		setAction((int)ActionID.DoNothing);
		CleanUpPreviousAction();
		// This stops every coroutine on the shared tutorial service, including any handler
		// searches still waiting from this state.
		EvbeDor.Service.Get<TutorialService>().StopAllCoroutines();
	}

	public override void EndState()
	{
		D.Warn("End Gacha Scene Seq State!");
		m_tutorialState.compCheckPoint();
	}

	private void CleanUpPreviousAction()
	{
		// The arrow layer is destroyed only while something listens on OnClicked, which is taken
		// as a sign that an arrow step is active.
		if(ProjectCollisionBox.OnClicked != null && ProjectCollisionBox.OnClicked.GetInvocationList().Length >= 1)
		{
			EvbeDor.Service.Get<PopupService>().DestroyTutorialArrowLayer();
			ProjectCollisionBox.OnClicked -= onActionFin;
		}
		
		// onActionFin is removed whatever other listeners exist.
		if( StoryTellingHandler.OnStoryTellingIsFin != null )
		if( StoryTellingHandler.OnStoryTellingIsFin.GetInvocationList().Length >= 1)
		{
			StoryTellingHandler.OnStoryTellingIsFin -= onActionFin;
		}
	}

	protected override void onActionFin( params object[] param )
	{	
		// Handlers are detached before the next step attaches its own, so one tap or dialogue end
		// moves forward exactly one step.
		CleanUpPreviousAction();
		// indicateGeneralOkBtn has no case, so a callback arriving in that action does nothing.
		switch((ActionID)getCurrentActionID)
		{
			case ActionID.ExplainPremiumGachaIntro:
				ClaimGemData();
				break;
			case ActionID.indicatePremium:
				DoIndicateSummonFreeButton();
				break;
			case ActionID.indicateGachaPopupSummonBtn:
				DoIndicateWaitForGacha();
				break;
			case ActionID.indicateNextBtn:
				if( EvbeDor.Service.Get<PopupService>().Blocking != null )
				{
					EvbeDor.Service.Get<PopupService>().Blocking.SetActive(false);
				}
				EndState();
				break;
		}
	}

	private void ExplainPremiumGachaIntro()
	{
		EvbeDor.Service.Get<PopupService>().ShowStoryTellingLayer("NPC_0002", "EXPLAIN_PREMIUM_GACHA_TUTORIAL_TEXT", true);
		StoryTellingHandler.OnStoryTellingIsFin += onActionFin;
		// The action is set after subscribing, and onActionFin reads it to pick the next step.
		setAction((int)ActionID.ExplainPremiumGachaIntro);
	}

	private void ClaimGemData()
	{
		GachaScreenSceneHandler __gachaScreenHandler = GameObject.FindObjectOfType<GachaScreenSceneHandler>();
		// If the handler is not in the scene yet, this polls for it and calls itself again once it
		// is found.
		if(__gachaScreenHandler == null)
		{
			EvbeDor.Service.Get<TutorialService>().StartCoroutine(this.DoWaitTillFindSelectedType<GachaScreenSceneHandler>(
			delegate(object[] action)
			{
				ClaimGemData();
			}));
			return;
		}

		/* Turn on tutorial remote */
		EvbeDor.Service.Get<TutorialService>().EnableTouch(false);
		GachaScreenSceneHandler.OnTutorialGemClaimSuccessEvent += OnGemClaimSuccess;
		GachaScreenSceneHandler.OnTutorialGemClaimFailEvent += OnGemClaimFail;
		__gachaScreenHandler.ClaimGemFromServer();
	}

	private void OnGemClaimSuccess( params object[] param )
	{
		// Each callback removes both handlers, as the claim ends with one of them.
		GachaScreenSceneHandler.OnTutorialGemClaimSuccessEvent -= OnGemClaimSuccess;
		GachaScreenSceneHandler.OnTutorialGemClaimFailEvent -= OnGemClaimFail;
		EvbeDor.Service.Get<TutorialService>().EnableTouch(true);
		DoIndicatePremiumButton();
	}

	private void OnGemClaimFail( params object[] param )
	{
		GachaScreenSceneHandler.OnTutorialGemClaimFailEvent -= OnGemClaimFail;
		GachaScreenSceneHandler.OnTutorialGemClaimSuccessEvent -= OnGemClaimSuccess;
		EvbeDor.Service.Get<TutorialService>().EnableTouch(true);
		// A failed claim still moves on to the premium button so the tutorial does not stall.
		DoIndicatePremiumButton();
	}

	private void DoIndicatePremiumButton()
	{
		GachaTypeMenuListHandler __gachaTypeHandler = GameObject.FindObjectOfType<GachaTypeMenuListHandler>();
		if(__gachaTypeHandler == null)
		{
			EvbeDor.Service.Get<TutorialService>().StartCoroutine(this.DoWaitTillFindSelectedType<GachaTypeMenuListHandler>(
			delegate(object[] action)
			{
				DoIndicatePremiumButton();
			}));
			return;
		}

		for( int index = 0; index < __gachaTypeHandler.createdItems.Count; index++ ) 
		{
			GachaTypeMenuListItem __item = __gachaTypeHandler.createdItems[index].GetComponent<GachaTypeMenuListItem>();
			// Only the menu item whose single gacha has data ID 2 gets the instruction box and the
			// arrow.
			if(__item.getGachaToken.getSingleGacha.GachaDataID == GachaTypeMenuListItem.PREMIUM_GACHA_TYPE)
			{
				EvbeDor.Service.Get<PopupService>().ShowTutorialInstructionBox("INDICATE_PREMIUM_SUMMON_INSTRUCTION_TEXT");
				EvbeDor.Service.Get<PopupService>().ShowTutorialArrowLayer(__item.GetTutorialPremiumFreeButton, ArrowDirection.DEFAULT);
				ProjectCollisionBox.OnClicked += onActionFin;
			}
		}
		// The action is set even when no item matches, in which case no arrow or click handler is
		// added.
		setAction( (int)ActionID.indicatePremium );
	}

	private void DoIndicateWaitForGacha()
	{
		GachaUnitDetailHandler __gachaDetailHandler = GameObject.FindObjectOfType<GachaUnitDetailHandler>();
		if(__gachaDetailHandler == null)
		{
			EvbeDor.Service.Get<TutorialService>().StartCoroutine(this.DoWaitTillFindSelectedType<GachaUnitDetailHandler>(
			delegate(object[] action)
			{
				DoIndicateWaitForGacha();
			}));
			return;
		}

		// No action is set here, so the current action stays indicateGachaPopupSummonBtn until the
		// animation event arrives.
		GachaUnitDetailHandler.OnTutorialGachaAnimationFinished += OnFinishGacha;
	}

	private void DoIndicateSummonFreeButton()
	{
		GachaSummonPopup __summonPopup = GameObject.FindObjectOfType<GachaSummonPopup>();
		if(__summonPopup == null)
		{
			EvbeDor.Service.Get<TutorialService>().StartCoroutine(this.DoWaitTillFindSelectedType<GachaSummonPopup>(
			delegate(object[] action)
			{
				DoIndicateSummonFreeButton();
			}));
			return;
		}

		GameObject __button = __summonPopup.GetSummonButtonForTutorial;
		if( __button == null )
		{
			// The step is tried again the next frame.
			D.Error("[TUTORIAL] - GachaSceneSeqState.cs summon button is null, please retry!", true);
			EvbeDor.Service.Get<TutorialService>().StartCoroutine(this.doWaitOneFrame(delegate(object[] action) { DoIndicateSummonFreeButton(); }));
			return;
		}
		EvbeDor.Service.Get<PopupService>().ShowTutorialArrowLayer(__button, ArrowDirection.SLANT_SLIGHTLY );
		ProjectCollisionBox.OnClicked += onActionFin;
		setAction( (int)ActionID.indicateGachaPopupSummonBtn );
	}

	private void DoIndicateNextButton()
	{
		GachaUnitDetailHandler __gachaDetailHandler = GameObject.FindObjectOfType<GachaUnitDetailHandler>();
		// There is no wait here because this runs from the animation-finished event, when the
		// detail handler has already been found.
		EvbeDor.Service.Get<PopupService>().ShowTutorialArrowLayer(__gachaDetailHandler.getOkBtn, ArrowDirection.SLANT_SLIGHTLY );
		ProjectCollisionBox.OnClicked += onActionFin;
		setAction( (int)ActionID.indicateNextBtn );
	}

	private void OnFinishGacha( params object[] param )
	{
		GachaUnitDetailHandler.OnTutorialGachaAnimationFinished -= OnFinishGacha;
		DoIndicateNextButton();
	}
}

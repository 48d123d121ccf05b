using UnityEngine;

/// <summary>
/// - Learn to earn Sequnce:
/// - Part I: Indicate Gem Converter Button
/// 
/// - Note:
/// - For this sequence, we want to indicate gem converter button in Mainscreen.
/// - But you know the player might be in other status layer, so we will post this
/// - and wait for mainscreen to load and incicate the gem converter button.
/// 
/// - Also, we want to give some flexible for different sequences that use this script.
/// - The previous Seq ID in the tutorial control point decides whether the
/// - battle reward story is told before the gem converter intro.
/// </summary>
public class GemConverterSeqState : TutorialSeqState
{
	public enum ActionID
	{
		ExplainGemConverterIntro = 0,
		ExplainGemConverterBattleRewardIntro,
		IndicateGemConverterButton,
		ExplainGemBattleRewardIntro,
		DoNothing,
	}

	public GemConverterSeqState( TutorialCPstate tutorialState, int id, InstFSMManager FSM ) :
	base ( tutorialState, id, FSM )
	{ }

	public override void onEnterState()
	{
		int prevSeqId = EvbeDor.Service.Get<TutorialService>().getCurrTutoCP.getPrevSeqID;
		D.Warn("[GemConverterSeqState] - Enter gem converter Seq");
		base.onEnterState();

		if( EvbeDor.Service.Get<SceneService>().IsMainScene() )
		{
			EvbeDor.Service.Get<TutorialService>().HideArrowInMainScreen();
			// A previous sequence ID of zero skips the battle reward story and goes straight to
			// the merchant intro.
			if( prevSeqId == 0 )
			{
				ExplainGemConverterIntro();
			}
			else
			{
				ExplainGemConverterBattleRewardIntro();
			}
		}
		else
		{
			// After the main screen's load this always starts with the merchant intro, whatever the
			// previous sequence ID was.
			SceneService.OnPostSceneLoaded += OnMainSceneLoadFinished;
		}
	}

	private void OnMainSceneLoadFinished(params object[] param )
	{
		if( !EvbeDor.Service.Get<SceneService>().IsMainScene() )
			return;
		SceneService.OnPostSceneLoaded -= OnMainSceneLoadFinished;
		// The main-screen arrow stays hidden during this sequence and is shown again in EndState.
		EvbeDor.Service.Get<TutorialService>().HideArrowInMainScreen();
		ExplainGemConverterIntro();
	}

	public override void onExitState()
	{
		base.onExitState();
		SceneService.OnPostSceneLoaded -= OnMainSceneLoadFinished;
		setAction((int)ActionID.DoNothing);
	}

	public override void EndState()
	{
		base.EndState();
		EvbeDor.Service.Get<TutorialService>().ShowArrowInMainScreen();
		// This stops every coroutine on the shared tutorial service, not only the ones this state
		// started.
		EvbeDor.Service.Get<TutorialService>().StopAllCoroutines();
		m_tutorialState.compCheckPoint();
	}

	private void CleanUpPreviousAction()
	{
		if(ProjectCollisionBox.OnClicked != null && ProjectCollisionBox.OnClicked.GetInvocationList().Length >= 1)
		{
			EvbeDor.Service.Get<PopupService>().DestroyTutorialArrowLayer();
			ProjectCollisionBox.OnClicked -= onActionFin;
		}
		
		if( StoryTellingHandler.OnStoryTellingIsFin != null )
		if( StoryTellingHandler.OnStoryTellingIsFin.GetInvocationList().Length >= 1)
		{
			StoryTellingHandler.OnStoryTellingIsFin -= onActionFin;
		}
	}

	protected override void onActionFin( params object[] param )
	{	
		CleanUpPreviousAction();
		switch((ActionID)getCurrentActionID)
		{
			// The battle reward story is followed by the merchant intro, then the converter
			// button.
			case ActionID.ExplainGemConverterBattleRewardIntro:
				ExplainGemConverterIntro();
				break;
			case ActionID.ExplainGemConverterIntro:
				IndicateGemConverterButton();
				break;
			case ActionID.IndicateGemConverterButton:
				// The convert popup is opened on the tutorial's side when the tap lands, before
				// the checkpoint is completed.
				EvbeDor.Service.Get<PopupService>().ShowConvertGoldPopup();
				EndState();
				break;
		}
	}

	private void IndicateGemConverterButton()
	{
		StatusLayerHandler __statusLayer = GameObject.FindObjectOfType<StatusLayerHandler>();
		if(__statusLayer == null)
		{
			EvbeDor.Service.Get<TutorialService>().StartCoroutine(this.DoWaitTillFindSelectedType<StatusLayerHandler>(
			delegate(object[] action)
			{
				IndicateGemConverterButton();
			}));
			return;
		}
		// The final false argument is passed through to the arrow layer unchanged; its effect is
		// set there.
		EvbeDor.Service.Get<PopupService>().ShowTutorialArrowLayer(__statusLayer.GetGoldConverterButton, ArrowDirection.OPPOSITE, false);
		ProjectCollisionBox.OnClicked += onActionFin;
		setAction( (int)ActionID.IndicateGemConverterButton );
	}

	private void ExplainGemConverterBattleRewardIntro()
	{
		EvbeDor.Service.Get<PopupService>().ShowStoryTellingLayer("NPC_0002", "GEM_CONVERTER_TRIGGER_COMPLETE_STORY_TEXT", true);
		StoryTellingHandler.OnStoryTellingIsFin += onActionFin;
		setAction( (int)ActionID.ExplainGemConverterBattleRewardIntro );
	}

	private void ExplainGemConverterIntro()
	{
		EvbeDor.Service.Get<PopupService>().ShowStoryTellingLayerWithNPCName("NPC_MERCHANT", "NPC_MERCHANT", "GEM_CONVERTER_INTRO_TUTORIAL_TEXT", true);
		StoryTellingHandler.OnStoryTellingIsFin += onActionFin;
		setAction( (int)ActionID.ExplainGemConverterIntro );
	}
}

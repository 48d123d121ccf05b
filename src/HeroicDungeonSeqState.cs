using UnityEngine;

/// <summary>
/// - Heroic dungeon Sequnce:
/// - Part I: Indicate Heroic Dungeon Button
/// 
/// - Note:
/// - For this sequence, we want to indicate Heroic dungeon button in Mainscreen.
/// - But you know the player might be in other status layer, so we will post this
/// - and wait for mainscreen to load and incicate the Heroic dungeon button.
/// 
/// - The previous Seq ID in the tutorial control point decides whether the
/// - battle reward story is told before the dungeon node is indicated.
/// </summary>
public class HeroicDungeonSeqState : TutorialSeqState
{
	public enum ActionID
	{
		ExplainDungeonBattleReward = 0,
		IndicateDungeonNode,
		IndicateDungeonHeroicTab,
		DoNothing,
	}

	public HeroicDungeonSeqState( TutorialCPstate tutorialState, int id, InstFSMManager FSM ) :
	base ( tutorialState, id, FSM )
	{ }

	public override void onEnterState()
	{
		int prevSeqId = EvbeDor.Service.Get<TutorialService>().getCurrTutoCP.getPrevSeqID;
		D.Error("[HeroicDungeonSeqState] - Enter heroic dungeon Seq");
		base.onEnterState();
		
		if( EvbeDor.Service.Get<SceneService>().IsMainScene() )
		{
			// A previous sequence ID of zero skips the battle reward story and goes straight to
			// the dungeon node.
			if( prevSeqId == 0 )
			{
				IndicateDungeonNode();
			}
			else
			{
				ExplainDungeonBattleReward();
			}
		}
		else
		{
			// This waits for the main screen's load, and then unsubscribes itself.
			SceneService.OnPostSceneLoaded += OnMainSceneLoadFinished;
		}
	}

	private void OnMainSceneLoadFinished(params object[] param )
	{
		if( !EvbeDor.Service.Get<SceneService>().IsMainScene() )
			return;
		SceneService.OnPostSceneLoaded -= OnMainSceneLoadFinished;
		// After a scene load the battle reward story is always skipped, whatever the previous
		// sequence ID was.
		IndicateDungeonNode();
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
		// This stops every coroutine on the shared tutorial service, including polls started by
		// other states.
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
		// The order is story, then dungeon node, then heroic tab, then end; each step advances on
		// one tap.
		switch((ActionID)getCurrentActionID)
		{
			case ActionID.ExplainDungeonBattleReward:
				IndicateDungeonNode();
				break;
			case ActionID.IndicateDungeonNode:
				IndicateDungeonHeroicTab();
				break;
			case ActionID.IndicateDungeonHeroicTab:
				EndState();
				break;
		}
	}

	private void IndicateDungeonNode()
	{
		UIMapHandler __mapHandler = GameObject.FindObjectOfType<UIMapHandler>();
		if(__mapHandler == null )
		{
			EvbeDor.Service.Get<TutorialService>().StartCoroutine(this.DoWaitTillFindSelectedType<UIMapHandler> (
			delegate(object[] action)
			{
				IndicateDungeonNode();
			}));
			return;
		}

		// The map scrolls first so the arrow is placed on a node that is on screen.
		__mapHandler.ScrollToNode(__mapHandler.GetFirstIncarnamNode);
		EvbeDor.Service.Get<PopupService>().ShowTutorialArrowLayer(__mapHandler.GetFirstIncarnamNode, ArrowDirection.DEFAULT);
		ProjectCollisionBox.OnClicked += onActionFin;
		setAction( (int)ActionID.IndicateDungeonNode );
	}

	private void IndicateDungeonHeroicTab()
	{
		DungeonConfirmLayerHandler __dungeonLayerHandler = GameObject.FindObjectOfType<DungeonConfirmLayerHandler>();
		if(__dungeonLayerHandler == null )
		{
			EvbeDor.Service.Get<TutorialService>().StartCoroutine(this.DoWaitTillFindSelectedType<DungeonConfirmLayerHandler> (
			delegate(object[] action)
			{
				IndicateDungeonHeroicTab();
			}));
			return;
		}

		// The heroic tab step points at the button the confirm layer exposes as
		// GetEliteDungeonButton.
		EvbeDor.Service.Get<PopupService>().ShowTutorialArrowLayer(__dungeonLayerHandler.GetEliteDungeonButton, ArrowDirection.DEFAULT);
		ProjectCollisionBox.OnClicked += onActionFin;
		setAction( (int)ActionID.IndicateDungeonHeroicTab );
	}

	private void ExplainDungeonBattleReward()
	{
		EvbeDor.Service.Get<PopupService>().ShowStoryTellingLayer("NPC_0002", "HERIOCDUNGEON_TRIGGER_COMPLETE_STORY_TEXT", true);
		StoryTellingHandler.OnStoryTellingIsFin += onActionFin;
		setAction( (int)ActionID.ExplainDungeonBattleReward );
	}
}

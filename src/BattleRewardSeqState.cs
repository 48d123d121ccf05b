/*
 * Drives the tutorial step on the battle reward screen. On entry it turns off touch on the battle
 * result and waits for the reward scene's animation-finished event. That event turns touch back on
 * and starts either an arrow on the home button (Incarnam1) or an NPC story text picked by the
 * current checkpoint. Each step adds onActionFin to a static click or story-finished event and
 * records its ActionID with setAction, so onActionFin knows the next step. An arrow click ends the
 * state, and EndState picks the next FSM state from the current checkpoint.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using EvbeDor;

public class BattleRewardSeqState : TutorialSeqState
{
	public  BattleRewardSeqState(TutorialCPstate tutorialState, int id, InstFSMManager FSM) : base(tutorialState, id, FSM)
	{

	}

	/// <summary>
	/// Values are stored with setAction and read back in onActionFin through getCurrentActionID;
	/// DoNothing is 0, which is what onExitState passes to setAction.
	/// </summary>
	public enum ActionID
	{
		DoNothing,
		ExplainIncarnamComplete,
		DoIndicateHomeButton,
		DoIndicateNextLevelButton,
	}

	public override void  onEnterState ()
	{
		D.Warn("[BattleRewardSeqState] - Enter battle reward state");

		base.onEnterState();

		// Touch stays off until DoEnterBattleReward turns it on after the reward animation
		// finishes.
		Service.Get<TutorialService>().EnableTouchForBattleResult(false);
		
		BattleRewardSceneNewHandler.OnAnimationFinishPlayingEvent += this.DoEnterBattleReward;
	}

	public override void  onExitState ()
	{
		base.onExitState();
		// Covers an exit before the animation event fired; removing a handler that is not
		// subscribed leaves the event unchanged.
		BattleRewardSceneNewHandler.OnAnimationFinishPlayingEvent -= this.DoEnterBattleReward;

		setAction(0);
	}

	public override void EndState ()
	{
		// Listeners are removed before the state changes, so a later click or story end does not
		// call onActionFin on this state again.
		CleanUpPreviousAction();
		
		base.EndState();

		// Also stops any DoWaitTillFindSelectedType retry started by the indicate methods, since
		// those run on this service.
		Service.Get<TutorialService>().StopAllCoroutines();

		// Incarnam stages go through ChangeToIncarnamState. HeroicDungeonTrigger completes the
		// checkpoint instead of changing state. A checkpoint id that matches no branch leaves the
		// FSM where it is.
		if(Service.Get<TutorialService>().IsIncarnam_BattleRewardTutorialStage())
		{
			ChangeToIncarnamState();
		}
		else if(Service.Get<TutorialService>().getCurrTutoCP.GetId() == (int)TutorialCPStateID.ArenaTrigger)
		{
			m_FSM.ChangeState((int)ArenaTriggerCPState.SeqStateID.ArenaTrigger);
		}
		else if(Service.Get<TutorialService>().getCurrTutoCP.GetId() == (int)TutorialCPStateID.VortexTrigger)
		{
			m_FSM.ChangeState((int)VortexTriggerCPState.SeqStateID.TriggerVortex);
		}
		else if(Service.Get<TutorialService>().getCurrTutoCP.GetId() == (int)TutorialCPStateID.HeroicDungeonTrigger)//after heroic dungeon
		{
			m_tutorialState.compCheckPoint();
        }
		else if(Service.Get<TutorialService>().getCurrTutoCP.GetId() == (int)TutorialCPStateID.GemConverterTrigger)
		{
			m_FSM.ChangeState((int)GemConverterTriggerCPState.SeqStateID.TriggerGemConverter);
		}
		else if(Service.Get<TutorialService>().getCurrTutoCP.GetId() == (int)TutorialCPStateID.SkillUpgradeTrigger)
		{
			m_FSM.ChangeState((int)SkillUpgradeTriggerCPState.SeqStateID.TriggerSkillUpgrade);
		}			
	}
	
	void DoEnterBattleReward(object[] param)
	{
		// Unsubscribes first, so the sequence starts once per entry even if the event is raised
		// again.
		BattleRewardSceneNewHandler.OnAnimationFinishPlayingEvent -= this.DoEnterBattleReward;
		
		Service.Get<TutorialService>().EnableTouchForBattleResult(true);

		if(Service.Get<TutorialService>().getCurrTutoCP != null)
		{
			StartBattleRewardStoryTelling();
		}
	}

	/// <summary>
	/// Each Incarnam checkpoint has its own CP state enum, so the end state id comes from the
	/// matching enum; an unmatched id changes nothing.
	/// </summary>
	void ChangeToIncarnamState()
	{
		//Change state
		if(Service.Get<TutorialService>().getCurrTutoCP.GetId() == (int)TutorialCPStateID.Incarnam1Checkpoint)
		{
			m_FSM.ChangeState((int)Incarnam1CPState.SeqStateID.IncarnamEndSeqState);
		}
		else if(Service.Get<TutorialService>().getCurrTutoCP.GetId() == (int)TutorialCPStateID.Incarnam2Checkpoint)
		{
			m_FSM.ChangeState((int)Incarnam2CPState.SeqStateID.IncarnamEndSeqState);
		}
		else if(Service.Get<TutorialService>().getCurrTutoCP.GetId() == (int)TutorialCPStateID.Incarnam4Checkpoint)
		{
			m_FSM.ChangeState((int)Incarnam4CPState.SeqStateID.IncarnamEndSeqState);
		}
		else if(Service.Get<TutorialService>().getCurrTutoCP.GetId() == (int)TutorialCPStateID.Incarnam13Checkpoint)
		{
			m_FSM.ChangeState((int)Incarnam13CPState.SeqStateID.IncarnamEndSeqState);
		}
	}
	
	private void CleanUpPreviousAction()
	{
		//Remove listener
		if(ProjectCollisionBox.OnClicked != null && ProjectCollisionBox.OnClicked.GetInvocationList().Length >= 1)
		{
			//destroy layer
			Service.Get<PopupService>().DestroyTutorialArrowLayer(true);
			ProjectCollisionBox.OnClicked = (GalnovoAction)Delegate.Remove(ProjectCollisionBox.OnClicked, new GalnovoAction(onActionFin));
		}

		//Remove listener
		if(StoryTellingHandler.OnStoryTellingIsFin != null && StoryTellingHandler.OnStoryTellingIsFin.GetInvocationList().Length >= 1)
		{
			StoryTellingHandler.OnStoryTellingIsFin = (GalnovoAction)Delegate.Remove(StoryTellingHandler.OnStoryTellingIsFin, new GalnovoAction(onActionFin));
		}
	}
	
	protected override void onActionFin(object[] param)
	{
		//Important because the function is passed as a param then the onAssignAction get auto Released this function while the state going to change
		//need to release hos is that creen clean up old state initialzie new state
		CleanUpPreviousAction();

		// ExplainIncarnamComplete (story finished) leads to an arrow on the next-level or home
		// button. Either arrow action, once clicked, ends the state. DoNothing falls through with
		// no effect.
		switch((ActionID)getCurrentActionID)
		{
		case ActionID.ExplainIncarnamComplete:
			{
				if(Service.Get<TutorialService>().getCurrTutoCP.GetId() == (int)TutorialCPStateID.Incarnam1Checkpoint || Service.Get<TutorialService>().getCurrTutoCP.GetId() == (int)TutorialCPStateID.HeroicDungeonTrigger)
				{
					DoIndicateNextLevelButton();
				}
				else
				{
					DoIndicateHomeButton();
				}
			}
			break;

		case ActionID.DoIndicateHomeButton:
		case ActionID.DoIndicateNextLevelButton:
			{
				EndState();
			}
			break;
		}
	}
	
	void DoIndicateNextLevelButton()
	{
		BattleRewardSceneNewHandler battleReward = (BattleRewardSceneNewHandler)UnityEngine.Object.FindObjectOfType(typeof(BattleRewardSceneNewHandler));
		// The reward handler may not be in the scene yet, so a coroutine waits for it and then
		// calls this method again.
		if(battleReward == null)
		{
			Service.Get<TutorialService>().StartCoroutine(DoWaitTillFindSelectedType<BattleRewardSceneNewHandler>((action) => DoIndicateNextLevelButton()));
			return;
		}

		Service.Get<PopupService>().ShowTutorialArrowLayer(battleReward.GetNextLevelButton, ArrowDirection.TOP_RIGHT, true);
		// The next click raised through ProjectCollisionBox.OnClicked calls onActionFin with this
		// action set.
		ProjectCollisionBox.OnClicked = (GalnovoAction)Delegate.Combine(ProjectCollisionBox.OnClicked, new GalnovoAction(onActionFin));

		setAction((int)ActionID.DoIndicateNextLevelButton);
	}
	
	
	void DoIndicateHomeButton()
	{
		BattleRewardSceneNewHandler battleReward = (BattleRewardSceneNewHandler)UnityEngine.Object.FindObjectOfType(typeof(BattleRewardSceneNewHandler));
		if(battleReward == null)
		{
			Service.Get<TutorialService>().StartCoroutine(DoWaitTillFindSelectedType<BattleRewardSceneNewHandler>((action) => DoIndicateHomeButton()));
			return;
		}
		
		Service.Get<PopupService>().ShowTutorialArrowLayer(battleReward.GetHomeButton, ArrowDirection.TOP_RIGHT, true);
		ProjectCollisionBox.OnClicked = (GalnovoAction)Delegate.Combine(ProjectCollisionBox.OnClicked, new GalnovoAction(onActionFin));

		setAction((int)ActionID.DoIndicateHomeButton);
	}
	
	void StartBattleRewardStoryTelling()
	{
		// Incarnam1 skips the story text and goes straight to the home button arrow.
		if(Service.Get<TutorialService>().getCurrTutoCP.GetId() == (int)TutorialCPStateID.Incarnam1Checkpoint)
		{
			DoIndicateHomeButton();
		}
		else
		{
			ExplainIncarnam_Complete();
		}
	}

	void ExplainIncarnam_Complete()
	{
		// Branch order matters: checkpoint ids are tested first, then the arena and vortex stage
		// checks, so the first match wins. If nothing matches, the key stays string.Empty.
		string storytellingKey = string.Empty;
		if(Service.Get<TutorialService>().getCurrTutoCP.GetId() == (int)TutorialCPStateID.Incarnam1Checkpoint)
		{
			storytellingKey = "INCARNAM_01_COMPLETE_STORY_TEXT";
		}
		else if(Service.Get<TutorialService>().getCurrTutoCP.GetId() == (int)TutorialCPStateID.Incarnam2Checkpoint)
		{
			storytellingKey = "INCARNAM_02_COMPLETE_STORY_TEXT";
		}
		else if(Service.Get<TutorialService>().getCurrTutoCP.GetId() == (int)TutorialCPStateID.Incarnam4Checkpoint)
		{
			storytellingKey = "INCARNAM_04_COMPLETE_STORY_TEXT";
		}
		else if(Service.Get<TutorialService>().getCurrTutoCP.GetId() == (int)TutorialCPStateID.Incarnam13Checkpoint)
		{
			storytellingKey = "INCARNAM_13_COMPLETE_STORY_TEXT";
		}
		else if(Service.Get<TutorialService>().IsArena_TutorialStage())
		{
			storytellingKey = "ARENA_TRIGGER_COMPLETE_STORY_TEXT";	
		}
		else if(Service.Get<TutorialService>().IsVortex_TutorialStage())
		{
			storytellingKey = "VORTEX_TRIGGER_COMPLETE_STORY_TEXT";	
		}
		else if(Service.Get<TutorialService>().getCurrTutoCP.GetId() == (int)TutorialCPStateID.HeroicDungeonTrigger)// ---> after heroic dungeon
		{
			storytellingKey = "HEROIC_DUNGEON_TRIGGER_COMPLETE_STORY_TEXT";
		}
		else if(Service.Get<TutorialService>().getCurrTutoCP.GetId() == (int)TutorialCPStateID.GemConverterTrigger)
		{
			storytellingKey = "GEM_CONVERTER_TRIGGER_COMPLETE_STORY_TEXT";
		}
		else if(Service.Get<TutorialService>().getCurrTutoCP.GetId() == (int)TutorialCPStateID.SkillUpgradeTrigger)
		{
			storytellingKey = "SKILL_UPGRADE_TRIGGER_COMPLETE_STORY_TEXT";
		}
		Service.Get<PopupService>().ShowStoryTellingLayerWithNPCName("NPC_0002", "NPC_0002", storytellingKey, true);
		// When the story telling finishes, onActionFin runs with ExplainIncarnamComplete set.
		StoryTellingHandler.OnStoryTellingIsFin = (GalnovoAction)Delegate.Combine(StoryTellingHandler.OnStoryTellingIsFin, new GalnovoAction(onActionFin));

		setAction((int)ActionID.ExplainIncarnamComplete);
	}	
}

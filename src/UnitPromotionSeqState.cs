/*
 * Guides the player through promoting a unit: an arrow on a promotable knight in the squad list,
 * then on the promote button, then on the popup's yes button, then a closing story. Each step
 * subscribes onActionFin to a static click or story event and records its ActionID. onActionFin
 * unsubscribes and starts the step after the recorded one. Steps whose UI is missing wait on
 * TutorialService and rerun themselves. EndState completes the checkpoint after the story, when no
 * promotable knight is found, or when the popup reports insufficient gold.
 */
using UnityEngine;
using UnityExtensions;
using System.Collections;
using System.Collections.Generic;

public class UnitPromotionSeqState : TutorialSeqState
{
	/// <summary>
	/// Read by onActionFin to pick the next step; DoNothing has no case, so callbacks after exit
	/// are ignored.
	/// </summary>
	public enum ActionID
	{
		IndicateSelectPromotionUnit = 0,
		IndicatePromoteButton,
		IndicatePromotePopupYesButton,
		ExplainUnitPromote_Complete,
		DoNothing,
	}
	
	public UnitPromotionSeqState (TutorialCPstate tutorialState, int id, InstFSMManager FSM) : base (tutorialState, id, FSM)
	{
	}
	
	public override void onEnterState(){

		D.Warn("[UnitPromotionSeqState] - Enter unit promotion sequence");
		base.onEnterState();
		
		// Saving is disabled before the first step is shown.
		EvbeDor.Service.Get<TutorialService>().DisableSaving();

		DoSelectPromotionUnit();
	}
	
	public override void onExitState(){
		setAction((int)ActionID.DoNothing);
	}
	
	public override void EndState(){
		EvbeDor.Service.Get<TutorialService>().StopAllCoroutines();
		m_tutorialState.compCheckPoint();
	}

	/// <summary>
	/// Here the arrow layer is always destroyed with true; there is no flag to keep the instruction
	/// box.
	/// </summary>
	void CleanUpPreviousAction()
	{
		//Clean up previous arrow and collision box 
		if(ProjectCollisionBox.OnClicked != null &&  ProjectCollisionBox.OnClicked.GetInvocationList().Length >= 1)
		{
			EvbeDor.Service.Get<PopupService>().DestroyTutorialArrowLayer(true);
			ProjectCollisionBox.OnClicked -= new GalnovoAction(onActionFin);
		}
		
		//Clean up the callback for unit indicator story telling
		if(StoryTellingHandler.OnStoryTellingIsFin != null && StoryTellingHandler.OnStoryTellingIsFin.GetInvocationList().Length >= 1)
		{
			StoryTellingHandler.OnStoryTellingIsFin -= new GalnovoAction(onActionFin);
		}
	}
	
	/// <summary>
	/// Cleanup first prevents onActionFin from being subscribed twice to the same static event.
	/// </summary>
	protected override void onActionFin (object[] param){

		CleanUpPreviousAction();
		
		switch ((ActionID)getCurrentActionID) {
		case ActionID.IndicateSelectPromotionUnit:
			DoIndicatePromoteButton();
			break;
		case ActionID.IndicatePromoteButton:
			DoIndicatePromotePopupYesButton();
			break;
		case ActionID.IndicatePromotePopupYesButton:
			// The yes click went through, so the gold failure handler is dropped before the
			// closing story.
			UnitPromotionDetailsHandler.OnTutorialInsufficientGoldPromote -= OnTutorialFailPromote;
			ExplainUnitPromote_Complete();
			break;
		case ActionID.ExplainUnitPromote_Complete:
			EndState();
			break;
		}
	}

	void DoSelectPromotionUnit()
	{
		UIUnitSquad squad = GameObject.FindObjectOfType<UIUnitSquad>();

		if(squad == null)
		{
			EvbeDor.Service.Get<TutorialService>().StartTask(DoWaitTillFindSelectedType<UIUnitSquad>( (param)=>
			                                                               {
				DoSelectPromotionUnit();
			}));
			return;
		}
		
		EvbeDor.Service.Get<TutorialService>().StartTask(WaitToSelectUnit(squad));
	}
	
	/// <summary>
	/// Arrows the first item whose ID is TutorialService.KNIGHT_1 and whose unit can promote, then
	/// stops. With no match it falls through to EndState. An empty list logs and returns without
	/// ending.
	/// </summary>
	IEnumerator WaitToSelectUnit(UIUnitSquad uiUnitSquad) 
	{
		GUIMenuSlide slide = uiUnitSquad; 
		UIUnitDragListItem[] itemList = slide.Panel.GetComponentsInChildren<UIUnitDragListItem>();
		
		if(itemList == null || itemList.Length == 0)
		{
			D.Error("[UnitPromotionSeqState] Draglist item is null");
			yield break;
		}

		foreach(UIUnitDragListItem dragItem in itemList)
		{
			if(dragItem == null)
				continue;
			
			if(dragItem.GetUnitID() == TutorialService.KNIGHT_1 && dragItem.GetUnitData().isCanPromote)
			{
				EvbeDor.Service.Get<PopupService>().ShowTutorialArrowLayer(dragItem.gameObject,ArrowDirection.OPPOSITE,true);
				ProjectCollisionBox.OnClicked += new GalnovoAction(onActionFin);
				setAction((int)ActionID.IndicateSelectPromotionUnit);
				yield break;
			}
		}

		//If Player can't promote (no gold, not qualified, unit etc) skip current tutorial state and start DO instance
		EndState();
	}
	
	void DoIndicatePromoteButton()
	{
		UIUnitSquad squad = GameObject.FindObjectOfType<UIUnitSquad>();
		
		// Also waits while the squad exists but its promote button is still null.
		if(squad == null || squad.GetPromoteButton == null)
		{
			EvbeDor.Service.Get<TutorialService>().StartTask(DoWaitTillFindSelectedType<UIUnitSquad>( (param)=>
			{
				DoIndicatePromoteButton();
			}));
			return;
		}
		
		EvbeDor.Service.Get<PopupService>().ShowTutorialInstructionBox("UNIT_PROMOTE_INSTRUCTION_TEXT_01",true);
		EvbeDor.Service.Get<PopupService>().ShowTutorialArrowLayer(squad.GetPromoteButton,ArrowDirection.DEFAULT,true);
		ProjectCollisionBox.OnClicked += new GalnovoAction(onActionFin);
		setAction((int)ActionID.IndicatePromoteButton);		
	}
	
	void DoIndicatePromotePopupYesButton()
	{
		UnitPromotionDetailsHandler popUp = GameObject.FindObjectOfType<UnitPromotionDetailsHandler>();
		
		if(popUp == null)
		{
			//Wait till the game object is created in scene 
			EvbeDor.Service.Get<TutorialService>().StartTask(DoWaitTillFindSelectedType<UnitPromotionDetailsHandler>( (param)=>{
					DoIndicatePromotePopupYesButton();
				}));
			
			return;
		}

		// Subscribed before the arrow shows, so a refused promotion ends the sequence instead of
		// leaving it waiting.
		UnitPromotionDetailsHandler.OnTutorialInsufficientGoldPromote += OnTutorialFailPromote;

		EvbeDor.Service.Get<PopupService>().ShowTutorialArrowLayer(popUp.GetYesButton,ArrowDirection.DEFAULT,true);
		ProjectCollisionBox.OnClicked += new GalnovoAction(onActionFin);
		
		setAction((int)ActionID.IndicatePromotePopupYesButton);
	}

	/// <summary>
	/// Removes itself before ending, so the event cannot end the state twice.
	/// </summary>
	void OnTutorialFailPromote(object[] param)
	{
		UnitPromotionDetailsHandler.OnTutorialInsufficientGoldPromote -= OnTutorialFailPromote;
		D.Error("UnitPromotionSeqState.cs - not enough gold to promote in tutorial, ending state now");
		EndState();
	}

	void ExplainUnitPromote_Complete()
	{
		EvbeDor.Service.Get<PopupService>().ShowStoryTellingLayer("NPC_0002","UNIT_PROMOTE_COMPLETE_NPC_TEXT",true);
		// The story's finish reaches onActionFin with ExplainUnitPromote_Complete, which ends the
		// state.
		StoryTellingHandler.OnStoryTellingIsFin += new GalnovoAction(onActionFin);
		setAction((int)ActionID.ExplainUnitPromote_Complete);
	}
}

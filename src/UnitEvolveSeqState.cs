/*
 * Guides the player through evolving a unit: an opening story, the side menu button, the unit
 * button, the evolvable unit, the evolve button, the popup's yes button, then a closing story.
 * Each step shows an arrow or story layer, subscribes onActionFin to a static click or
 * story-finished event, and records its ActionID with setAction. onActionFin first unsubscribes
 * through CleanUpPreviousAction, then switches on the recorded ID to start the next step. A step
 * whose UI object is not yet in the scene starts a wait on TutorialService and reruns itself from
 * the callback. EndState completes the checkpoint after the closing story, when no evolvable unit
 * is found, or on an insufficient-gold event.
 */
using UnityEngine;
using UnityExtensions;
using System.Collections;
using System.Collections.Generic;

public class UnitEvolveSeqState : TutorialSeqState
{
	/// <summary>
	/// The order matters to onActionFin, because each value names the step last started and its
	/// case starts the one after it. DoNothing has no case, so a callback that arrives after exit
	/// does nothing.
	/// </summary>
	public enum ActionID
	{
		ExplainTriggerEvolve = 0,
		DoIndicateMenuButton,
		DoIndicateUnitButton,
		IndicateEvolveUnit,
		IndicateEvolveButton,
		IndicateEvolvePopup,
		ExplainEvolve_Complete,
		DoNothing,
	}

	/// <summary>
	/// Passed to DestroyTutorialArrowLayer during cleanup. DoIndicateMenuButton sets it to false so
	/// its instruction box is kept for the next step, and every cleanup sets it back to true.
	/// </summary>
	bool m_destroyTutorialBox; 

	public UnitEvolveSeqState (TutorialCPstate tutorialState, int id, InstFSMManager FSM) : base (tutorialState, id, FSM)
	{
		
	}
	
	public override void onEnterState(){
		D.Warn("[UnitEvolveSeqState] - Enter Unit Evolution Seq");
		base.onEnterState();

		ExplainEvolve_Trigger();
	}
	
	public override void onExitState(){
		base.onExitState();
		// Parks the action on DoNothing so no late callback can advance a sequence that has left.
		setAction((int)ActionID.DoNothing);
	}

	public override void EndState(){
		base.EndState();
		// Stops every coroutine on the shared TutorialService, including pending wait-and-retry
		// tasks of this sequence, before the checkpoint completes.
		EvbeDor.Service.Get<TutorialService>().StopAllCoroutines();

		m_tutorialState.compCheckPoint();
	}

	/// <summary>
	/// Removing a newly built delegate works because delegates compare by target and method, so it
	/// matches the one added by the previous step. Each removal runs only when the event has at
	/// least one handler.
	/// </summary>
	void CleanUpPreviousAction()
	{
		//Clean up previous arrow and collision box 
		if(ProjectCollisionBox.OnClicked != null &&  ProjectCollisionBox.OnClicked.GetInvocationList().Length >= 1)
		{
			EvbeDor.Service.Get<PopupService>().DestroyTutorialArrowLayer(m_destroyTutorialBox);
			ProjectCollisionBox.OnClicked -= new GalnovoAction(onActionFin);
		}
		
		//Clean up the callback for unit indicator story telling
		if(StoryTellingHandler.OnStoryTellingIsFin != null && StoryTellingHandler.OnStoryTellingIsFin.GetInvocationList().Length >= 1)
		{
			StoryTellingHandler.OnStoryTellingIsFin -= new GalnovoAction(onActionFin);
		}
		
		// Reset so later steps destroy the box unless one of them clears the flag again.
		m_destroyTutorialBox = true; 
	}
	
	/// <summary>
	/// Cleanup must come first: each next step adds onActionFin again to the same static event, and
	/// without the removal one click would run this method twice.
	/// </summary>
	protected override void onActionFin (object[] param){
		CleanUpPreviousAction();
		
		switch ((ActionID)getCurrentActionID) {
		case ActionID.ExplainTriggerEvolve:
		{
			// Subscribed before the menu step starts, so the unit-button step is started by the
			// menu-open event rather than by this switch.
			UIMenuDrop.OnOpenMenuEvent += DoIndicateUnitButton;
			DoIndicateMenuButton();
		}
			break;
		case ActionID.DoIndicateMenuButton:
		{
			// After the menu button is clicked, the menu is opened from code, and
			// DoIndicateUnitButton then runs from OnOpenMenuEvent.
			DoUIMenuDrop();
		}
			break;
		case ActionID.DoIndicateUnitButton:
		{
			IndicateEvolveUnit();
		}
			break;
		case ActionID.IndicateEvolveUnit:
		{
			IndicateEvolveButton();
		}
			break;
		case ActionID.IndicateEvolveButton:
		{
			IndicateEvolvePopup();
		}
			break;
		case ActionID.IndicateEvolvePopup:
		{
			// The evolve went through, so the gold failure handler is dropped.
			UnitEvolvePopupHandler.OnInsufficientGoldEvent -= OnInsufficientGoldPopup;
			ExplainEvolve_Complete();
		}
			break;
		case ActionID.ExplainEvolve_Complete:
		{
			EndState();
		}
			break;

		}
	}
	//-------------------------------------------------------------------
	//    Trigger  
	//------------------------------------------------------------------- 
	void ExplainEvolve_Trigger()
	{
		//Show the story telling layer for unit indicator
		EvbeDor.Service.Get<PopupService>().ShowStoryTellingLayer("NPC_0002","EVOLVE_UNIT_TRIGGER_TEXT",true);
		StoryTellingHandler.OnStoryTellingIsFin += new GalnovoAction(onActionFin);
		setAction((int)ActionID.ExplainTriggerEvolve);
	}
	//------------------------------------------------------------------- 
	//    Drop Menu 
	//-------------------------------------------------------------------
	void DoIndicateMenuButton()
	{
		UISideMenu sideMenu = GameObject.FindObjectOfType<UISideMenu>();
		
		if(GameObject.FindObjectOfType<UISideMenu>() == null)
		{
			// The side menu is not in the scene yet, so wait for it and call this method again
			// once it exists.
			EvbeDor.Service.Get<TutorialService>().StartCoroutine(DoWaitTillFindSelectedType<UISideMenu>( (param)=>
			{
				DoIndicateMenuButton();
			}));
			return;
		}
		
		EvbeDor.Service.Get<PopupService>().ShowTutorialInstructionBox("INDICATE_UNIT_EVOLVE_MENU_INSTRUCTION_TEXT",true);
		EvbeDor.Service.Get<PopupService>().ShowTutorialArrowLayer(sideMenu.GetMenuButton,ArrowDirection.OPPOSITE,false);
		
		ProjectCollisionBox.OnClicked += new GalnovoAction(onActionFin);
		
		//Do not destroy tutorial box because it will be overriten at the beginning of callback 
		m_destroyTutorialBox = false; 
		
		// Recorded after subscribing, so the click that arrives is matched to this step in
		// onActionFin.
		setAction((int)ActionID.DoIndicateMenuButton);
	}

	void DoUIMenuDrop()
	{
		UISideMenu sideMenu = GameObject.FindObjectOfType<UISideMenu>();
		
		if(GameObject.FindObjectOfType<UISideMenu>() == null)
		{
			EvbeDor.Service.Get<TutorialService>().StartCoroutine(DoWaitTillFindSelectedType<UISideMenu>( (param)=>
			{
				DoUIMenuDrop();
			}));
			return;
		}
		
		EvbeDor.Service.Get<PopupService>().DestroyTutorialArrowLayer(false);
		
		sideMenu.GetUIMenuDropHandler.OnMenuClicked();
	}
	
	/// <summary>
	/// Unsubscribes at once, so opening the menu again later does not show this arrow a second
	/// time.
	/// </summary>
	void DoIndicateUnitButton(object[] param) //Callback called when open up the unit menu 
	{
		UIMenuDrop.OnOpenMenuEvent -= DoIndicateUnitButton;
		
		UISideMenu sideMenu = GameObject.FindObjectOfType<UISideMenu>();

		EvbeDor.Service.Get<PopupService>().ShowTutorialInstructionBox("INDICATE_UNIT_EVOLVE_MENU_INSTRUCTION_TEXT",false);
		EvbeDor.Service.Get<PopupService>().ShowTutorialArrowLayer(sideMenu.GetUnitButton,ArrowDirection.OPPOSITE,true);
		
		ProjectCollisionBox.OnClicked += new GalnovoAction(onActionFin);
		
		setAction((int)ActionID.DoIndicateUnitButton);
	}
	//------------------------------------------------------------------
	//    Unit Squad
	//------------------------------------------------------------------
	void IndicateEvolveUnit()
	{
		UIUnitSquad squad = GameObject.FindObjectOfType<UIUnitSquad>();
		if(squad == null)
		{
			EvbeDor.Service.Get<TutorialService>().StartTask(DoWaitTillFindSelectedType<UIUnitSquad>( (param)=>
			{
				IndicateEvolveUnit();
			}));
			return;
		}
		
		EvbeDor.Service.Get<TutorialService>().StartTask(WaitToSelectUnit(squad));
	}
	
	/// <summary>
	/// Puts the arrow on the first list item whose ID equals TutorialService's evolution trigger ID
	/// and whose unit can evolve; with no such item the sequence ends. An empty list logs an error
	/// and returns without calling EndState.
	/// </summary>
	IEnumerator WaitToSelectUnit(UIUnitSquad uiUnitSquad) 
	{
		GUIMenuSlide slide = uiUnitSquad; 
		UIUnitDragListItem[] itemList = slide.Panel.GetComponentsInChildren<UIUnitDragListItem>();
		
		if(itemList == null || itemList.Length == 0)
		{
			D.Error("[UnitEvolveSeqState] Draglist item is null");
			yield break;
		}
		
		uint tutorialEvoTriggerUnitID = EvbeDor.Service.Get<TutorialService>().GetEvolutionTriggerUnitID; 
		bool foundEvolveUnit = false;
		
		for(int n=0; n < itemList.Length; n++)
		{
			UIUnitDragListItem dragItem = itemList[n];
			
			if(dragItem == null)
				continue;
			
			if(dragItem.GetUnitID() == tutorialEvoTriggerUnitID && dragItem.GetUnitData().isCanEvolve)
			{
				foundEvolveUnit = true;
				
				
				// The offset of 20 right and 40 down moves the arrow away from the item's pivot.
				EvbeDor.Service.Get<PopupService>().ShowTutorialArrowOffsetLayer(dragItem.gameObject,new Vector3(20.0f,-40.0f,0),ArrowDirection.DEFAULT,true);
				ProjectCollisionBox.OnClicked += new GalnovoAction(onActionFin);
				setAction((int)ActionID.IndicateEvolveUnit);
				// Only the first matching item is indicated.
				break;
			}
		}
		
		if(!foundEvolveUnit)
		{
			// No qualifying unit, so the tutorial skips ahead by completing the checkpoint.
			EndState();
		}
	}
	
	void IndicateEvolveButton()
	{
		UIUnitSquad squad = GameObject.FindObjectOfType<UIUnitSquad>();
		if(squad == null)
		{
			EvbeDor.Service.Get<TutorialService>().StartTask(DoWaitTillFindSelectedType<UIUnitSquad>( (param)=>
			{
				IndicateEvolveButton();
			}));
			return;
		}
		
		EvbeDor.Service.Get<PopupService>().ShowTutorialInstructionBox("EVOLVE_UNIT_BUTTON_INSTRUCTION_TEXT",true);
		EvbeDor.Service.Get<PopupService>().ShowTutorialArrowLayer(squad.GetUnitEvolveButton,ArrowDirection.TOP_RIGHT,true);
		ProjectCollisionBox.OnClicked += new GalnovoAction(onActionFin);
		setAction((int)ActionID.IndicateEvolveButton);		
	}
	//------------------------------------------------------------------
	//    Unit Evolve Popup
	//------------------------------------------------------------------	
	void IndicateEvolvePopup()
	{
		UnitEvolvePopupHandler popUp = GameObject.FindObjectOfType<UnitEvolvePopupHandler>();
		
		if(popUp == null)
		{
			EvbeDor.Service.Get<TutorialService>().StartTask(DoWaitTillFindSelectedType<UnitEvolvePopupHandler>( (param)=>
			{
				IndicateEvolvePopup();
			}));
			return;
		}
		
		EvbeDor.Service.Get<PopupService>().ShowTutorialArrowLayer(popUp.GetYesButton,ArrowDirection.DEFAULT,true);
		ProjectCollisionBox.OnClicked += new GalnovoAction(onActionFin);
		
		setAction((int)ActionID.IndicateEvolvePopup);
		
		// From here on, an evolve refused for lack of gold ends the sequence. onActionFin removes
		// this handler on the success path.
		UnitEvolvePopupHandler.OnInsufficientGoldEvent += OnInsufficientGoldPopup;
	}
	
	/// <summary>
	/// Removes itself before ending, so a repeated event cannot call EndState twice.
	/// </summary>
	void OnInsufficientGoldPopup(object[] param)
	{
		UnitEvolvePopupHandler.OnInsufficientGoldEvent -= OnInsufficientGoldPopup;
		EndState();
	}
	//------------------------------------------------------------------
	//    Unit Evolve Complete
	//------------------------------------------------------------------	
	void ExplainEvolve_Complete()
	{
		//Show the story telling layer for unit indicator
		EvbeDor.Service.Get<PopupService>().ShowStoryTellingLayer("NPC_0002","EVOLVE_UNIT_COMPLETE_NPC_TEXT",true);
		StoryTellingHandler.OnStoryTellingIsFin += new GalnovoAction(onActionFin);
		setAction((int)ActionID.ExplainEvolve_Complete);
	}
}

/*
 * Guides the player through summoning a unit: an opening story, the side menu button, a menu
 * opened from code, the unit button, a summonable unit, and the summon popup's yes button. It then
 * waits for the gacha result popup to be clicked before a closing story. Each step subscribes
 * onActionFin to a static click or story event and records its ActionID, and onActionFin
 * unsubscribes and starts the next step. After the yes click no new ID is recorded.
 * OnSummonFinish, driven by the gacha popup event, starts the final story. EndState completes the
 * checkpoint after it, when no summonable unit is found, or on insufficient gold.
 */
using UnityEngine;

public class UnitSummonSeqState : TutorialSeqState
{
	public enum ActionID
	{
		ExplainTriggerSummon = 0,
		DoIndicateMenuButton,
		DoIndicateUnitButton,
		IndicateSummonUnit,
		IndicateSummonPopup,
		IndicateSummonUnitPopup,
		ExplainSummonFinish,
		DoNothing,
	}

	int m_lastUnitIndex; 
	public UnitSummonSeqState (TutorialCPstate tutorialState, int id, InstFSMManager FSM) : base (tutorialState, id, FSM)
	{
		
	}
	
	public override void onEnterState(){
		D.Error("[UnitSummonSeqState] - Enter unit summon sequence");
		base.onEnterState();

		ExplainSummon_Trigger();
	}
	
	public override void onExitState(){
		base.onExitState();
		setAction((int)ActionID.DoNothing);
	}

	public override void EndState(){
		base.EndState();
		
		EvbeDor.Service.Get<TutorialService>().StopAllCoroutines();

		m_tutorialState.compCheckPoint();

	}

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

		// Removes OnSummonFinish only when it is the sole handler of the gacha event; with two or
		// more it stays.
		if(GachaUnitPopupHandler.OnTutorialGachaUnitPopupClickedEvent != null &&  GachaUnitPopupHandler.OnTutorialGachaUnitPopupClickedEvent.GetInvocationList().Length == 1)
		{
			GachaUnitPopupHandler.OnTutorialGachaUnitPopupClickedEvent -= new GalnovoAction(OnSummonFinish);
		}
	}
	
	protected override void onActionFin (object[] param){
		CleanUpPreviousAction();
		
		switch ((ActionID)getCurrentActionID) {
		case ActionID.ExplainTriggerSummon:
		{
			DoIndicateMenuButton();
		}
			break;
		case ActionID.DoIndicateMenuButton:
		{
			// Subscribed just before the menu is opened from code, so DoIndicateUnitButton runs
			// when it opens.
			UIMenuDrop.OnOpenMenuEvent += DoIndicateUnitButton;
			DoUIMenuDrop();
		}
			break;
		case ActionID.DoIndicateUnitButton:
		{
			IndicateSummonUnit();
		}
			break;
		case ActionID.IndicateSummonUnit:
		{
			IndicateSummonPopup();
		}
			break;
		case ActionID.IndicateSummonPopup:
		{
			// After the yes click, the sequence waits for the gacha result popup to be clicked
			// instead of showing a new arrow; the summon went through, so the gold failure handler
			// is dropped.
			UnitSummonPopupHandler.OnInsufficientGoldEvent -= OnInsufficientGoldPopup;
			GachaUnitPopupHandler.OnTutorialGachaUnitPopupClickedEvent += new GalnovoAction(OnSummonFinish);
		}
			break;
		case ActionID.ExplainSummonFinish:
		{
			EndState();
		}
			break;

		}
	}
	//-------------------------------------------------------------------
	//    Trigger  
	//------------------------------------------------------------------- 
	void ExplainSummon_Trigger()
	{
		//Show the story telling layer for unit indicator
		EvbeDor.Service.Get<PopupService>().ShowStoryTellingLayer("NPC_0002","SUMMON_TRIGGER_TEXT",true);
		StoryTellingHandler.OnStoryTellingIsFin += new GalnovoAction(onActionFin);
		setAction((int)ActionID.ExplainTriggerSummon);
	}
	//------------------------------------------------------------------- 
	//    Drop Menu 
	//-------------------------------------------------------------------
	void DoIndicateMenuButton()
	{
		UISideMenu sideMenu = GameObject.FindObjectOfType<UISideMenu>();
		
		if(sideMenu == null)
		{
			EvbeDor.Service.Get<TutorialService>().StartCoroutine(DoWaitTillFindSelectedType<UISideMenu>( (param)=>
			{
				DoIndicateMenuButton();
			}));
			return;
		}
		
		EvbeDor.Service.Get<PopupService>().ShowTutorialInstructionBox("INDICATE_TRIGGER_MENU_INSTRUCTION_TEXT",true);
		EvbeDor.Service.Get<PopupService>().ShowTutorialArrowLayer(sideMenu.GetMenuButton,ArrowDirection.OPPOSITE,false);
		
		ProjectCollisionBox.OnClicked += new GalnovoAction(onActionFin);
		
		setAction((int)ActionID.DoIndicateMenuButton);
	}

	void DoUIMenuDrop()
	{
		UISideMenu sideMenu = GameObject.FindObjectOfType<UISideMenu>();
		
		if(sideMenu == null)
		{
			EvbeDor.Service.Get<TutorialService>().StartCoroutine(DoWaitTillFindSelectedType<UISideMenu>( (param)=>
			{
				DoUIMenuDrop();
			}));
			return;
		}
		
		// The menu arrow is removed before the menu opens.
		EvbeDor.Service.Get<PopupService>().DestroyTutorialArrowLayer(true);
		
		sideMenu.GetUIMenuDropHandler.OnMenuClicked();
	}
	
	void DoIndicateUnitButton(object[] param) //Callback called when open up the unit menu 
	{
		UIMenuDrop.OnOpenMenuEvent -= DoIndicateUnitButton;
		
		UISideMenu sideMenu = GameObject.FindObjectOfType<UISideMenu>();
		
		if(sideMenu == null)
		{
			// The lambda's argument is named differently, so the retry passes on the original
			// param.
			EvbeDor.Service.Get<TutorialService>().StartCoroutine(DoWaitTillFindSelectedType<UISideMenu>( (parameter)=>
			{
				DoIndicateUnitButton(param);
			}));
			return;
		}

		EvbeDor.Service.Get<PopupService>().ShowTutorialInstructionBox("INDICATE_TRIGGER_MENU_INSTRUCTION_TEXT",true);
		// Shifts the arrow 30 units left of the unit button.
		EvbeDor.Service.Get<PopupService>().ShowTutorialArrowOffsetLayer(sideMenu.GetUnitButton,new Vector3(-30.0f,0.0f,0.0f),ArrowDirection.OPPOSITE,true);
		
		ProjectCollisionBox.OnClicked += new GalnovoAction(onActionFin);
		
		setAction((int)ActionID.DoIndicateUnitButton);
	}
	//------------------------------------------------------------------
	//    Summon Unit
	//------------------------------------------------------------------
	void IndicateSummonUnit()
	{
		UIUnitSquad squad = GameObject.FindObjectOfType<UIUnitSquad>();
		if(squad == null)
		{
			EvbeDor.Service.Get<TutorialService>().StartCoroutine(DoWaitTillFindSelectedType<UIUnitSquad>( (param)=>
			{
				IndicateSummonUnit();
			}));
			return;
		}
		
		// Searches the squad's own children. An empty list logs and returns without EndState.
		UIUnitDragListItem[] itemList = squad.GetComponentsInChildren<UIUnitDragListItem>();
		
		if(itemList == null || itemList.Length == 0)
		{
			D.Error("[UnitEnhanceSeqState] Draglist item is null");
			return;
		}
		
		uint tutorialSummonTriggerUnitID = EvbeDor.Service.Get<TutorialService>().GetSummonTriggerUnitID; 
		bool foundSummonUnit = false;
		
		for(int n=0; n < itemList.Length; n++)
		{
			UIUnitDragListItem dragItem = itemList[n];
			
			if(dragItem == null)
				continue;
			
			// Only the first item matching TutorialService's summon trigger ID and able to summon
			// is indicated.
			if(dragItem.GetUnitID() == tutorialSummonTriggerUnitID && dragItem.GetUnitData().isCanSummon)
			{
				foundSummonUnit = true;
				EvbeDor.Service.Get<PopupService>().ShowTutorialArrowOffsetLayer(dragItem.gameObject,new Vector3(20.0f,-20.0f,0),ArrowDirection.DEFAULT,true);
				ProjectCollisionBox.OnClicked += new GalnovoAction(onActionFin);
				setAction((int)ActionID.IndicateSummonUnit); 
				break;
			}
		}
		
		if(!foundSummonUnit)
		{
			// No qualifying unit, so the tutorial skips ahead by completing the checkpoint.
			EndState();
		}
	}

	void IndicateSummonPopup()
	{
		UnitSummonPopupHandler popUp = GameObject.FindObjectOfType<UnitSummonPopupHandler>();
		
		if(popUp == null)
		{
			EvbeDor.Service.Get<TutorialService>().StartCoroutine(DoWaitTillFindSelectedType<UnitSummonPopupHandler>( (param)=>
			{
				IndicateSummonPopup();
			}));
			return;
		}
		
		EvbeDor.Service.Get<PopupService>().ShowTutorialArrowLayer(popUp.GetYesButton,ArrowDirection.DEFAULT,true);
		ProjectCollisionBox.OnClicked += new GalnovoAction(onActionFin);
		
		setAction((int)ActionID.IndicateSummonPopup);
		
		// From here on, a summon refused for lack of gold ends the sequence; onActionFin removes
		// this on success.
		UnitSummonPopupHandler.OnInsufficientGoldEvent += OnInsufficientGoldPopup;
	}

	/// <summary>
	/// Runs when the gacha result popup is clicked. It removes itself first, so a later summon
	/// result does not replay the closing story.
	/// </summary>
	void OnSummonFinish(object[] param)
	{
		GachaUnitPopupHandler.OnTutorialGachaUnitPopupClickedEvent -= new GalnovoAction(OnSummonFinish);
		ExplainSummonFinish();
	}

	/// <summary>
	/// Removes itself before ending, so the event cannot call EndState twice.
	/// </summary>
	void OnInsufficientGoldPopup(object[] param)
	{
		UnitSummonPopupHandler.OnInsufficientGoldEvent -= OnInsufficientGoldPopup;
		EndState();
	}

	void ExplainSummonFinish()
	{
		EvbeDor.Service.Get<PopupService>().ShowStoryTellingLayer("NPC_0002","NEW_UNIT_SUMMON_TUTORIAL_TEXT",true);
		// The story's finish reaches onActionFin with ExplainSummonFinish, which ends the state.
		StoryTellingHandler.OnStoryTellingIsFin += new GalnovoAction(onActionFin);
		setAction((int)ActionID.ExplainSummonFinish);
	}
}

/*
 * Runs a tutorial that leads the player from an intro story screen, through opening the side menu
 * and picking a unit, to its level-up page and a potion, then a closing story screen. Each step
 * shows an instruction box and an arrow on a UI element, subscribes onActionFin to a click,
 * release or story-finished event, and records its ActionID with setAction. onActionFin first
 * unsubscribes and clears the arrow, then switches on the recorded ID to start the next step. A
 * step whose UI is not in the scene yet starts a wait task that calls the same method again once
 * the component appears. After the potion step, the level-up event decides whether the potion step
 * repeats or the closing story follows.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System.Security.Cryptography;
using EvbeDor;
using UnityExtensions;

public class UnitEnhanceSeqState : TutorialSeqState
{
	/// <summary>
	/// setAction stores one of these values, and onActionFin reads it back, so the stored value
	/// always names the step that just finished rather than the one to run next.
	/// </summary>
	public enum ActionID
	{
		DoIndicateMenuButton = 0,
		DoIndicateUnitButton,
		IndicateSelectEnhanceUnit,
		IndicateEnhanceButton,
		IndicateLevelupDisplayUnit,
		IndicatePotionItem,
		IndicateCloseLevelup,
		IndicateUnitDetailBackButton,
		IndicateUnitListBackButton,
		ExplainUnitEnhance_Intro,
		ExplainUnitEnhance_Complete,
		DoNothing
	}

	/// <summary>
	/// Last result from the level-up event: true leads to the closing story, false shows the potion
	/// step again.
	/// </summary>
	private bool				m_hasUnitLevelUp;
	/// <summary>
	/// Passed to DestroyTutorialArrowLayer by CleanUpPreviousAction. A step that sets it to false
	/// makes the next teardown pass false. CleanUpPreviousAction then resets it to true.
	/// </summary>
	private bool 				m_destroyTutorialBox;

	public UnitEnhanceSeqState(TutorialCPstate tutorialState, int id, InstFSMManager FSM) : base(tutorialState, id, FSM){}
	
	/// <summary>
	/// Order matters: saving is turned off and a unit is guaranteed before the intro story starts,
	/// so the later unit-selection steps have something to point at.
	/// </summary>
	public override void onEnterState()
	{
		D.Warn ("[UnitEnhanceSeqState] - Enter state");
		base.onEnterState();
		
		Service.Get<TutorialService>().DisableSaving();
		AddUnitsToPlayerInventory();
		ExplainUnitEnhance_Intro();
	}

	/// <summary>
	/// Stops pending wait tasks and drops the level-up subscription so no callback from this state
	/// runs after exit. DoNothing matches no case in onActionFin's switch.
	/// </summary>
	public override void onExitState()
	{
		Service.Get<TutorialService>().StopAllCoroutines();
		UILevelUpPageHandler.OnTutorialUnitLevelUp -= OnIndicateUnitLevelup;
		this.setAction ((int)ActionID.DoNothing);
	}

	/// <summary>
	/// Completes the tutorial checkpoint. It is reached on success and whenever a step finds no
	/// potion, unit or potion item to point at.
	/// </summary>
	public override void EndState()
	{
        m_tutorialState.compCheckPoint();
	}

	#region Tutorial Flow
	/// <summary>
	/// If the player's unit collection is null or empty, the first ID in the initial unit list is
	/// added. Otherwise the inventory is left untouched.
	/// </summary>
	private void AddUnitsToPlayerInventory()
	{
	   if (GameUtility.GetGamePlayer().GetAllUnits() == null || GameUtility.GetGamePlayer().GetAllUnits().Count == 0)
       {
			GameUtility.GetGamePlayer().AddUnit(GameConstant.INIT_HARDCODED_UNIT_ID_LIST[0],true,true,true);
       }
		
	}

	/// <summary>
	/// Runs at every step change so the finished step's handler cannot fire again. Each block first
	/// checks that the event has any subscriber before tearing down the arrow layer and removing
	/// onActionFin.
	/// </summary>
	private void CleanUpPreviousAction()
	{
		if ( ProjectCollisionBox.OnClicked != null && ProjectCollisionBox.OnClicked.GetInvocationList().Length >= 1)
		{
			Service.Get<PopupService>().DestroyTutorialArrowLayer(m_destroyTutorialBox);
            ProjectCollisionBox.OnClicked -= onActionFin;
        }

		if ( ProjectCollisionBox.OnRelease != null && ProjectCollisionBox.OnRelease.GetInvocationList().Length >= 1)
		{
			Service.Get<PopupService>().DestroyTutorialArrowLayer(m_destroyTutorialBox);
			ProjectCollisionBox.OnRelease -= onActionFin;
		}

		// Unsubscribes onActionFin whatever other handler is attached.
		if ( StoryTellingHandler.OnStoryTellingIsFin != null && StoryTellingHandler.OnStoryTellingIsFin.GetInvocationList().Length >= 1)
		{
            StoryTellingHandler.OnStoryTellingIsFin -= onActionFin;
        }
		
		// Back to the default, so the next teardown passes true unless the next step clears the
		// flag again.
		m_destroyTutorialBox = true;

	}


	/// <summary>
	/// Example: after the menu arrow is clicked, the stored ID is DoIndicateMenuButton, so
	/// DoUIMenuDrop runs next.
	/// </summary>
	protected override void onActionFin(object[] param)
	{	
		CleanUpPreviousAction();

		switch ((ActionID)getCurrentActionID)
		{
			case ActionID.ExplainUnitEnhance_Intro:
				DoIndicateMenuButton();
			break;

			case ActionID.DoIndicateMenuButton:
				DoUIMenuDrop();
				break;

			case ActionID.DoIndicateUnitButton:
				// Subscribed before the unit list appears, so the result raised later from the
				// level-up page reaches OnIndicateUnitLevelup.
				UILevelUpPageHandler.OnTutorialUnitLevelUp += OnIndicateUnitLevelup;
				DoSelectEnhanceUnit();
				break;

			case ActionID.IndicateSelectEnhanceUnit:
				DoIndicateEnhanceButton();
			break;

			case ActionID.IndicateEnhanceButton:
				IndicateLevelupDisplayUnit();
				break;

			case ActionID.IndicateLevelupDisplayUnit:
				IndicatePotionItem();
				break;

			// No next step here. The potion release only goes through CleanUpPreviousAction, and
			// progress waits for the level-up event handled in OnIndicateUnitLevelup.
			case ActionID.IndicatePotionItem:
			break;

			case ActionID.ExplainUnitEnhance_Complete:
				Service.Get<PopupService>().DestroyTutorialArrowLayer();
				 EndState();
				break;
		}
	}

	/// <summary>
	/// If the side menu is not in the scene yet, this waits for it and calls itself again. Nothing
	/// is shown or subscribed until the menu exists.
	/// </summary>
	private void DoIndicateMenuButton()
	{
		UISideMenu uiMenu = TutorialService.FindObjectOfType<UISideMenu>();
		if ( uiMenu == null ) 
		{
			Service.Get<TutorialService>().StartCoroutine ( DoWaitTillFindSelectedType<UISideMenu>(delegate(object[] action) {
				DoIndicateMenuButton();
			}));
			return;
		}

		Service.Get<PopupService>().ShowTutorialInstructionBox("INDICATE_UNIT_ENHANCE_MENU_INSTRUCTION_TEXT");
		Service.Get<PopupService>().ShowTutorialArrowLayer(uiMenu.GetMenuButton, ArrowDirection.OPPOSITE);
		ProjectCollisionBox.OnClicked += onActionFin;
		this.setAction((int)ActionID.DoIndicateMenuButton);

	}







	/// <summary>
	/// Opens the menu drop in code instead of waiting for a click, and continues in
	/// DoIndicateUnitButton when the open event fires. The subscription comes before OnMenuClicked
	/// in case the event is raised during that call.
	/// </summary>
	private void DoUIMenuDrop()
	{
		UISideMenu uiMenu = TutorialService.FindObjectOfType<UISideMenu>();
		if ( uiMenu == null ) 
		{
			Service.Get<TutorialService>().StartTask ( DoWaitTillFindSelectedType<UISideMenu>(delegate(object[] action) {
				DoUIMenuDrop();
			}));
			return;
		}

		Service.Get<PopupService>().DestroyTutorialArrowLayer(false);
		UIMenuDrop.OnOpenMenuEvent += DoIndicateUnitButton;
		uiMenu.GetUIMenuDropHandler.OnMenuClicked();
	}



	/// <summary>
	/// Unsubscribes at once so a later menu open does not run this step again. The arrow is offset
	/// by -30 on x from the unit button.
	/// </summary>
	private void DoIndicateUnitButton(object[] param)
	{
        UIMenuDrop.OnOpenMenuEvent -= DoIndicateUnitButton;

		UISideMenu uiMenu = TutorialService.FindObjectOfType<UISideMenu>();
		Service.Get<PopupService>().ShowTutorialInstructionBox("INDICATE_UNIT_ENHANCE_MENU_INSTRUCTION_TEXT", false);
		Service.Get<PopupService>().ShowTutorialArrowOffsetLayer(uiMenu.GetUnitButton, new Vector3(-30,0,0), ArrowDirection.OPPOSITE);
        ProjectCollisionBox.OnClicked += onActionFin;
		this.setAction((int)ActionID.DoIndicateUnitButton);
	}

	/// <summary>
	/// Only waits for the squad screen; the actual pointing happens in the WaitToSelectUnit task.
	/// </summary>
	private void DoSelectEnhanceUnit()
	{
		UIUnitSquad uiUnitSquad = TutorialService.FindObjectOfType<UIUnitSquad>();
		if ( uiUnitSquad == null ) 
		{
			Service.Get<TutorialService>().StartTask ( DoWaitTillFindSelectedType<UIUnitSquad>(delegate(object[] action) {
				DoSelectEnhanceUnit();
			}));
			return;
		}

		Service.Get<TutorialService>().StartTask(WaitToSelectUnit(uiUnitSquad));
	}

	/// <summary>
	/// Waits until the squad menu has stopped sliding so the arrow lands on list items at their
	/// final positions.
	/// </summary>
	private IEnumerator WaitToSelectUnit(UIUnitSquad uiUnitSquad)
	{
		GUIMenuSlide menuSlide = uiUnitSquad.gameObject.GetComponentInChildren<GUIMenuSlide>();
		while(menuSlide.IsSliding()) yield return null;

		Dictionary<string, Unit> displayUnits = GameUtility.GetGamePlayer().GetAllUnits();
		UIUnitDragListItem[] dragItemList = uiUnitSquad.GetComponentsInChildren<UIUnitDragListItem>();
		if (dragItemList == null || dragItemList.Length <= 0 )
		{
			D.Error("[UnitEnhanceSeqState] Draglist item is null");
			yield return null;
		}

		// Two passes: first the designated tutorial unit if acquired and below max level,
		// otherwise the first acquired unit below max level. If neither is found, the tutorial
		// ends.
		bool isValidUnit = SelectEnhanceUnit(dragItemList, "UNIT_LEVELUP_TEXT_03");
		if (!isValidUnit)
		{
			isValidUnit = SelectAnyUnit(dragItemList, "UNIT_LEVELUP_TEXT_03");
		}
		
		if (!isValidUnit)
		{
			EndState();
		}
		this.setAction((int)ActionID.IndicateSelectEnhanceUnit);
	}

	/// <summary>
	/// Waits while either the squad screen or its promote button is missing. The level-up step
	/// needs a potion, so an empty potion inventory ends the tutorial here.
	/// </summary>
	private void DoIndicateEnhanceButton()
	{
		UIUnitSquad uiUnitSquad = TutorialService.FindObjectOfType<UIUnitSquad>();
		if (uiUnitSquad == null || uiUnitSquad.GetPromoteButton == null )
		{
			Service.Get<TutorialService>().StartTask ( DoWaitTillFindSelectedType<UIUnitSquad>(delegate(object[] action) {
				DoIndicateEnhanceButton();
			}));
			return;
		}

		List<Item> potions = GameUtility.GetGamePlayer().GetItemsFromInventory(MItemMaterial.ItemType.Potion);
		if (potions == null || potions.Count == 0)
		{
			D.Error("[UnitEnhanceSeqState] - No potions available, ending tutorial");
			Service.Get<PopupService>().DestroyTutorialArrowLayer();
			EndState();
			return;
		}
		else
		{
			D.Warn ("[UnitEnhanceSeqState] - Potions count: " + potions[0].itemId);
		}

		Service.Get<PopupService>().ShowTutorialInstructionBox("UNIT_LEVELUP_TUTORIAL_TEXT");
		Service.Get<PopupService>().ShowTutorialArrowLayer(uiUnitSquad.GetEnhanceButton, ArrowDirection.TOP_RIGHT);
		ProjectCollisionBox.OnClicked += onActionFin;
		this.setAction((int)ActionID.IndicateEnhanceButton);
	}

	/// <summary>
	/// Same two-pass choice as WaitToSelectUnit, on the level-up page's list items. The flag is
	/// cleared so the teardown after this click passes false.
	/// </summary>
	private void IndicateLevelupDisplayUnit()
	{
		UILevelUpPageHandler uiLevelUp = TutorialService.FindObjectOfType<UILevelUpPageHandler>();
		if ( uiLevelUp == null)
		{
			Service.Get<TutorialService>().StartTask ( DoWaitTillFindSelectedType<UILevelUpPageHandler>(delegate(object[] action) {
				IndicateLevelupDisplayUnit();
			}));
			return;
		}


		UIUnitDragLevelUpListItem[] dragItemList = uiLevelUp.GetComponentsInChildren<UIUnitDragLevelUpListItem>();
		if (dragItemList == null || dragItemList.Length <= 0 )
		{
			D.Error("[UnitEnhanceSeqState] IndicateLevelupDisplayUnit item is null");
			return;
		}

		m_destroyTutorialBox = false;
		bool isValidUnit = SelectLevelUpEnhanceUnit(dragItemList, "UNIT_LEVELUP_TEXT_03", true);
		if (!isValidUnit)
		{
			isValidUnit = SelectAnyLevelUpUnit(dragItemList, "UNIT_LEVELUP_TEXT_03", true);
		}

		if (!isValidUnit)
		{
			EndState();
		}

		this.setAction((int)ActionID.IndicateLevelupDisplayUnit);
	}

	/// <summary>
	/// Stops at the first match, so at most one arrow and one onActionFin subscription are added
	/// per call. Example: items [tutorial unit at max level, unacquired unit] give false, and
	/// nothing is subscribed.
	/// </summary>
	private bool SelectEnhanceUnit(UIUnitDragListItem[] dragItemList, string enumText, bool showBox = false)
	{
		for (int i = 0; i < dragItemList.Length; i++)
		{
			UIUnitDragListItem dragItem = dragItemList[i];
			if (dragItem != null && dragItem.GetUnitData() != null && 
			    dragItem.GetUnitData().is_aquired && 
			    dragItem.GetUnitData().unit_id == GameConstant.TUTORIAL_ENHANCE_UNIT_ID && 
			    !dragItem.GetUnitData().IsMaxLevel())
			{
				Service.Get<PopupService>().ShowTutorialInstructionBox(enumText, showBox);
				Service.Get<PopupService>().ShowTutorialArrowLayer(dragItem.gameObject, ArrowDirection.DEFAULT);
				ProjectCollisionBox.OnClicked += onActionFin;
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Fallback for SelectEnhanceUnit: the same tests without the unit ID check.
	/// </summary>
	private bool SelectAnyUnit(UIUnitDragListItem[] dragItemList, string enumText, bool showBox = false)
	{
		for (int i = 0; i < dragItemList.Length; i++)
		{
			UIUnitDragListItem dragItem = dragItemList[i];
			if (dragItem != null && dragItem.GetUnitData() != null &&
			    dragItem.GetUnitData().is_aquired &&
			    !dragItem.GetUnitData().IsMaxLevel())
			{
				Service.Get<PopupService>().ShowTutorialInstructionBox(enumText, showBox);
				Service.Get<PopupService>().ShowTutorialArrowLayer(dragItem.gameObject, ArrowDirection.DEFAULT);
				ProjectCollisionBox.OnClicked += onActionFin;
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Level-up page version of SelectEnhanceUnit: first acquired tutorial unit below max level.
	/// </summary>
	private bool SelectLevelUpEnhanceUnit(UIUnitDragLevelUpListItem[] dragItemList, string enumText, bool showBox = false)
	{
		for (int i = 0; i < dragItemList.Length; i++)
		{
			UIUnitDragLevelUpListItem dragItem = dragItemList[i];
			if (dragItem != null && dragItem.GetUnitData() != null &&
			    dragItem.GetUnitData().is_aquired &&
			    dragItem.GetUnitData().unit_id == GameConstant.TUTORIAL_ENHANCE_UNIT_ID && 
			    !dragItem.GetUnitData().IsMaxLevel())
			{
				Service.Get<PopupService>().ShowTutorialInstructionBox(enumText, showBox);
				Service.Get<PopupService>().ShowTutorialArrowLayer(dragItem.gameObject, ArrowDirection.DEFAULT);
				ProjectCollisionBox.OnClicked += onActionFin;
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Level-up page fallback: first acquired unit below max level, whatever its ID.
	/// </summary>
	private bool SelectAnyLevelUpUnit(UIUnitDragLevelUpListItem[] dragItemList, string enumText, bool showBox = false)
	{
		for (int i = 0; i < dragItemList.Length; i++)
		{
			UIUnitDragLevelUpListItem dragItem = dragItemList[i];
			if (dragItem != null && dragItem.GetUnitData() != null &&
			    dragItem.GetUnitData().is_aquired &&
			    !dragItem.GetUnitData().IsMaxLevel())
			{
				Service.Get<PopupService>().ShowTutorialInstructionBox(enumText, showBox);
				Service.Get<PopupService>().ShowTutorialArrowLayer(dragItem.gameObject, ArrowDirection.DEFAULT);
				ProjectCollisionBox.OnClicked += onActionFin;
				return true;
			}
		}
		
		return false;
	}

	/// <summary>
	/// Points at the potion at index 0 and listens for a release rather than a click. If that slot
	/// is empty, the tutorial ends. Also called again after each level-up attempt that did not
	/// level the unit.
	/// </summary>
	private void IndicatePotionItem()
	{
		UILevelUpPageHandler uiLevelUp = TutorialService.FindObjectOfType<UILevelUpPageHandler>();
		if ( uiLevelUp == null ) 
		{
			Service.Get<TutorialService>().StartTask ( DoWaitTillFindSelectedType<UILevelUpPageHandler>(delegate(object[] action) {
				IndicatePotionItem();
			}));
			return;
		}

		UIPotionItemHandler potionItemHandler = uiLevelUp.GetPotionList.GetPotionItemByIndex(0);
		if (potionItemHandler != null)
		{
			Service.Get<PopupService>().ShowTutorialInstructionBox("UNIT_LEVELUP_TEXT_03", false);
			Service.Get<PopupService>().ShowTutorialArrowLayer(potionItemHandler.gameObject, ArrowDirection.DEFAULT);
			ProjectCollisionBox.OnRelease += onActionFin;
		}
		else
		{
			EndState();
		}

		m_destroyTutorialBox = false;
		this.setAction((int)ActionID.IndicatePotionItem);
	}

	private void OnIndicateUnitLevelup(object[] param)
	{
        // One-shot handler. After a failed level-up it is subscribed again for the next potion.
        UILevelUpPageHandler.OnTutorialUnitLevelUp -= OnIndicateUnitLevelup;

		// param[0] is expected to hold a bool.
		m_hasUnitLevelUp = (bool)param[0];
		D.Warn ("Unit has leveled up press potion : " + m_hasUnitLevelUp);

		// Success tears everything down with true and moves to the closing story. Failure keeps
		// the teardown at false, subscribes again and points at the potion once more.
		if (m_hasUnitLevelUp)
		{
			m_destroyTutorialBox = true;
			CleanUpPreviousAction();
			Service.Get<PopupService>().DestroyTutorialArrowLayer(true);
			ExplainUnitEnhance_Complete();
		}
		else
		{
			m_destroyTutorialBox = false;
			CleanUpPreviousAction();
			Service.Get<PopupService>().DestroyTutorialArrowLayer(false);
			UILevelUpPageHandler.OnTutorialUnitLevelUp += OnIndicateUnitLevelup;
			IndicatePotionItem();
		}
	}

	/// <summary>
	/// Closing story. When it finishes, onActionFin sees ExplainUnitEnhance_Complete, removes the
	/// arrow layer and ends the state.
	/// </summary>
	private void ExplainUnitEnhance_Complete()
	{
		Service.Get<PopupService>().ShowStoryTellingLayer("NPC_0002", "UNIT_LEVELUP_TUTORIAL_TEXT_01");
		StoryTellingHandler.OnStoryTellingIsFin += onActionFin;
		this.setAction((int)ActionID.ExplainUnitEnhance_Complete);
		m_destroyTutorialBox = true;
	}

	/// <summary>
	/// First step. When the story finishes, onActionFin moves on to pointing at the menu button.
	/// </summary>
	private void ExplainUnitEnhance_Intro()
	{
		Service.Get<PopupService>().ShowStoryTellingLayer("NPC_0002", "UNIT_ENHANCE_STORY_TUTORIAL_TEXT");
		StoryTellingHandler.OnStoryTellingIsFin += onActionFin;
		this.setAction((int)ActionID.ExplainUnitEnhance_Intro);
	}
	#endregion
}

/*
 * Runs a tutorial sequence on the unit screen that leads the player from picking a unit through
 * enhancing it, evolving it and equipping a weapon. Most step methods show an arrow, instruction
 * box or story layer, subscribe onActionFin to a click or story-finished event, and record their
 * step with setAction. onActionFin reads that step back, unhooks handlers through
 * CleanUpPreviousAction and calls the next step. The evolve step instead continues only when
 * UIUnitSquad.OnEvolveUnitComplete fires. When a needed UI object is not in the scene yet, a step
 * starts a wait and passes a params wrapper that reruns the step once the object appears.
 */
using UnityEngine;
using System.Collections;
using UnityExtensions;

public class UnitDetailSeqState : TutorialSeqState
{
	/// <summary>
	/// Step ids stored through setAction and read back in onActionFin; a value with no case there,
	/// such as DoNothing, makes a late callback do nothing.
	/// </summary>
	public enum ActionID
	{
		IndicateDetailButton = 0,//explain button click 
		indicateEnhanceButton,
		indicateMaterial,
		indicateXpUnit,
		indicateConfirmBtn,
		IndicateFuseBtn,
		DoWaitEnhanceFin,
		indicateEnhanceSkipButton,
		indicateLevelUpButton,
		ExplainEvolveUnit,
		IndicateEvolveButton,
		IndicateEvolveConfrim,
		IndicateEvolveSkipButton,
		indicateGearButton,
		IndicateEquipItem,
		ExplainEquipItem,
		ExplainIndicateUnitEnhanceFinish,
		IndicateSummonButton,
		IndicateHomeButton,
		DoNothing,
	}

	/// <summary>
	/// Set by doIndicateEnhanceButton and read by onActionFin to decide whether enhancing goes on
	/// or the evolve explanation starts.
	/// </summary>
	private Unit m_currentSelectedUnit;
	/// <summary>
	/// Cached by doIndicateEnhanceButton so doIndicateEvolveButton can refresh it; it stays null if
	/// the enhance step never ran.
	/// </summary>
	private UnitSoloDisplay m_unitDisplay;
	/// <summary>
	/// Becomes true after the first enhance step, so later repeats neither show the instruction
	/// again nor subscribe the click handler a second time.
	/// </summary>
	private bool m_isEnhanceUnitStarted = false;

	public UnitDetailSeqState(TutorialCPstate tutorialState, int id, InstFSMManager FSM)
		: base(tutorialState, id, FSM)
	{
	}

	public override void onEnterState()
	{
		base.onEnterState();
		doIndicateDetailButton();
	}

	public override void onExitState()
	{
		// Parking on DoNothing means any event that still reaches onActionFin after exit matches
		// no case.
		setAction((int)ActionID.DoNothing);

		ProjectCollisionBox.OnClicked -= onActionFin;
		UIUnitSquad.OnEvolveUnitComplete -= OnEvolveAnimFin;
	}

	public override void EndState()
	{
		base.EndState();
		// The checkpoint is completed only when the tutorial service's current checkpoint id is
		// 41.
		if (EvbeDor.Service.Get<TutorialService>().getCurrTutoCP.GetId() == 41) //only for the first time
		{
			m_tutorialState.compCheckPoint();
		}
	}

	private void CleanUpPreviousAction(ActionID currentActionID)
	{
		// The enhance step repeats for each enhance click, so its click handler and arrow are kept
		// across repeats rather than removed here.
		if (currentActionID == ActionID.indicateEnhanceButton)
		{
			return;
		}
	
		// Unhooks this state's handler and takes the arrow layer down, whatever other handler is
		// attached.
		if (ProjectCollisionBox.OnClicked != null && ProjectCollisionBox.OnClicked.GetInvocationList().Length >= 1)
		{
			EvbeDor.Service.Get<PopupService>().DestroyTutorialArrowLayer();
			ProjectCollisionBox.OnClicked -= onActionFin;
		}

		// Removing a handler that is not subscribed has no effect, so this is harmless after click
		// steps.
		if(StoryTellingHandler.OnStoryTellingIsFin != null && StoryTellingHandler.OnStoryTellingIsFin.GetInvocationList().Length >= 1)
		{
			StoryTellingHandler.OnStoryTellingIsFin -= onActionFin;
		}
	}

	protected override void onActionFin(params object[] param)
	{
		// The step is read before cleanup and before the next step calls setAction, so the switch
		// acts on the step that just finished.
		ActionID currentActionID = (ActionID)getCurrentActionID;
		CleanUpPreviousAction(currentActionID);
		switch (currentActionID)
		{
			case ActionID.IndicateDetailButton:
				doIndicateEnhanceButton();
				break;

			case ActionID.indicateEnhanceButton:
				// Below max level the enhance step runs again on the same click subscription,
				// because cleanup skipped this step.
				if (m_currentSelectedUnit.GetCurrentLevel() < m_currentSelectedUnit.getMetaUnit().MaxLevel)
				{
					doIndicateEnhanceButton();
				}
				else
				{
					//explain level max need to evolve
					CleanUpPreviousAction(ActionID.ExplainEvolveUnit);
					ExplainEvolveUnit();
				}
				break;

			 case ActionID.ExplainEvolveUnit:
				 doIndicateEvolveButton();
				break;

			case ActionID.IndicateEvolveButton:
				// Evolving finishes on the animation event, not on a click, so the next step is
				// started from OnEvolveAnimFin.
				UIUnitSquad.OnEvolveUnitComplete += OnEvolveAnimFin;
				break;

			case ActionID.ExplainEquipItem:
				doIndicateGearButton();
				break;

			case ActionID.indicateGearButton:
				doIndicateEquipButton();
				break;

			case ActionID.IndicateEquipItem:
				ExplainIndicateUnitEnhanceFinish();
			break;

			case ActionID.ExplainIndicateUnitEnhanceFinish:
				EndState();
			break;

			case ActionID.IndicateHomeButton:
				EndState();
			break;
		}
	}

	private void OnEvolveAnimFin(params object[] param)
	{
		// Unsubscribing first makes this a one-shot handler, even if the evolve event fires again.
		UIUnitSquad.OnEvolveUnitComplete -= OnEvolveAnimFin;

		UIUnitSquad currentUnitDisplay = GameObject.FindObjectOfType<UIUnitSquad>();
		currentUnitDisplay.GetEnhanceButton.collider.enabled = false;		// disable enhance Unit Button so player cannot see the high level material

		ExplainIndicateEquip();
	}
	

	#region INDICATING EVENT

	void doIndicateDetailButton()
	{
		// If the squad screen is not loaded yet, a wait task reruns this method through the
		// DoIndicateDetailButton wrapper.
		UIUnitSquad currentUnitDisplay = GameObject.FindObjectOfType<UIUnitSquad>();

		if (currentUnitDisplay == null)
		{
			EvbeDor.Service.Get<TutorialService>().StartTask(DoWaitTillFindSelectedType<UIUnitSquad>(DoIndicateDetailButton));
			return;
		}
		
		
		UIUnitDragListItem[] draglistItems;
		draglistItems = currentUnitDisplay.GetComponentsInChildren<UIUnitDragListItem>();

		// With no list items the step logs an error and returns without subscribing any handler.
		if (draglistItems == null || draglistItems.Length <= 0)
		{
			D.Error("DRAG LIST ITEM is null or there is no tutorial unit item!!");
			return;
		}

		// Counts only the max-evolved items that come before the first non-max one, where the
		// arrow goes and the loop stops; e.g. items [maxed, not maxed, maxed] give a count of 1
		// and an arrow on the second item, so the count equals Length only when every item is max
		// evolved.
		int totalMaxEvolveUnits = 0;
		foreach (UIUnitDragListItem draglistItem in draglistItems)
		{
			bool maxEvolve = draglistItem.GetUnitData().IsMaxEvolve();

			if (maxEvolve == true)
			{
				++totalMaxEvolveUnits;
			}
			else
			{
				EvbeDor.Service.Get<PopupService>().ShowTutorialArrowLayer(draglistItem.gameObject);
				break;
			}
		}

		if (totalMaxEvolveUnits == draglistItems.Length)
		{
			EvbeDor.Service.Get<PopupService>().ShowGeneralInfoPopup("Error", "All units is already max evolved, cannot enhance unit", string.Empty, true, null, false);
			return;
		}

		// Selects the first item whose meta unit ID is the one paired with the leader's element:
		// FIRE with 40, WATER with 36, EARTH with 24, AIR with 28. For it the code takes off any
		// weapon, raises the level by 1 and raises OnUnitSelected as if the player had picked it.
		// If no item matches, nothing is selected, but the click step is still set up below.
		foreach(UIUnitDragListItem draglistItem in draglistItems)
		{
			// The leader is fetched on each pass; without one, a popup shows and the step ends
			// with no handler subscribed.
			Unit currentLeaderUnit = GameUtility.GetGamePlayer().GetCurrentLeaderUnit();

			if (currentLeaderUnit == null)	// ERROR HANDLING
			{
				EvbeDor.Service.Get<PopupService>().ShowGeneralInfoPopup("Error", "No leader unit assigned, please assign it in party first!", string.Empty, false, null, false);
				return;
			}

			ELEMENT_TYPE leaderUnitElementType = (ELEMENT_TYPE)currentLeaderUnit.getMetaUnit().UnitElement;
			if (leaderUnitElementType == ELEMENT_TYPE.FIRE && draglistItem.GetUnitData().getMetaUnit().ID == 40)
			{
				if(draglistItem.GetUnitData().GetWeapon() != null)
					draglistItem.GetUnitData().RemoveItem(draglistItem.GetUnitData().GetWeapon().equipmentId);
				GameUtility.IncreaseUnitLevel_DEBUG(draglistItem.GetUnitData().ID, 1);
				UIUnitDragListItem.OnUnitSelected.InvokeEvent(new object[] { draglistItem.gameObject, draglistItem.GetUnitData(), draglistItem.IsInSquad(), draglistItem.m_currentIndex });
				break;
			}
			else if (leaderUnitElementType == ELEMENT_TYPE.WATER && draglistItem.GetUnitData().getMetaUnit().ID == 36)
			{
				if (draglistItem.GetUnitData().GetWeapon() != null)
					draglistItem.GetUnitData().RemoveItem(draglistItem.GetUnitData().GetWeapon().equipmentId);
				GameUtility.IncreaseUnitLevel_DEBUG(draglistItem.GetUnitData().ID, 1);
				UIUnitDragListItem.OnUnitSelected.InvokeEvent(new object[] { draglistItem.gameObject, draglistItem.GetUnitData(), draglistItem.IsInSquad(), draglistItem.m_currentIndex });
				break;
			}
			else if (leaderUnitElementType == ELEMENT_TYPE.EARTH && draglistItem.GetUnitData().getMetaUnit().ID == 24)
			{
				if (draglistItem.GetUnitData().GetWeapon() != null)
					draglistItem.GetUnitData().RemoveItem(draglistItem.GetUnitData().GetWeapon().equipmentId);
				GameUtility.IncreaseUnitLevel_DEBUG(draglistItem.GetUnitData().ID, 1);
				UIUnitDragListItem.OnUnitSelected.InvokeEvent(new object[] { draglistItem.gameObject, draglistItem.GetUnitData(), draglistItem.IsInSquad(), draglistItem.m_currentIndex });
				break;
			}
			else if (leaderUnitElementType == ELEMENT_TYPE.AIR && draglistItem.GetUnitData().getMetaUnit().ID == 28)
			{
				if (draglistItem.GetUnitData().GetWeapon() != null)
					draglistItem.GetUnitData().RemoveItem(draglistItem.GetUnitData().GetWeapon().equipmentId);
				GameUtility.IncreaseUnitLevel_DEBUG(draglistItem.GetUnitData().ID, 1);
				UIUnitDragListItem.OnUnitSelected.InvokeEvent(new object[] { draglistItem.gameObject, draglistItem.GetUnitData(), draglistItem.IsInSquad(), draglistItem.m_currentIndex });
				break;
			}
		}



		ProjectCollisionBox.OnClicked += onActionFin;
		setAction((int)ActionID.IndicateDetailButton);
	}

	void doIndicateEnhanceButton()
	{
		UIUnitSquad currentUnitDisplay = GameObject.FindObjectOfType<UIUnitSquad>();
		UnitSoloDisplay unitDisplay = GameObject.FindObjectOfType<UnitSoloDisplay>();
		m_unitDisplay = unitDisplay;
		// Both the squad screen and the solo display must be in the scene here; neither lookup is
		// null-checked.
		Unit currentSelectedUnit =  unitDisplay.GetCurrentUnitDisplay;
		m_currentSelectedUnit = currentSelectedUnit;
		
		if (currentSelectedUnit.IsMaxLevel() == false)
		{
			if (m_isEnhanceUnitStarted == false)
			{
				EvbeDor.Service.Get<PopupService>().ShowTutorialInstructionBox("INSTRUCTION_TEXT_0008");
				EvbeDor.Service.Get<PopupService>().ShowTutorialArrowLayer(currentUnitDisplay.GetEnhanceButton);
				ProjectCollisionBox.OnClicked += onActionFin;
			}
			setAction((int)ActionID.indicateEnhanceButton);
		}
		else
		{
			// A unit already at max level skips enhancing and goes straight to the evolve step
			// without recording an enhance step.
			EvbeDor.Service.Get<PopupService>().DestroyTutorialArrowLayer();
			ProjectCollisionBox.OnClicked -= onActionFin;
			doIndicateEvolveButton();
		}

		m_isEnhanceUnitStarted = true;
	}

	void doIndicateConfirmBtn()
	{
		UnitSelectLayerHandler unitselectionHandler = GameObject.FindObjectOfType<UnitSelectLayerHandler>();

		if (unitselectionHandler == null)
		{
			EvbeDor.Service.Get<TutorialService>().StartTask(DoWaitTillFindSelectedType<UnitSelectLayerHandler>(DoIndicateConfirmBtn));
			return;
		}

		EvbeDor.Service.Get<PopupService>().ShowTutorialInstructionBox("INSTRUCTION_TEXT_01");
		EvbeDor.Service.Get<PopupService>().ShowTutorialArrowLayer(unitselectionHandler.getConfirmBtn);

		ProjectCollisionBox.OnClicked += onActionFin;
		setAction((int)ActionID.indicateConfirmBtn);
	}

	void DoIndicateFuseBtn()
	{
		UIUnitSquad currentUnitDisplay = GameObject.FindObjectOfType<UIUnitSquad>();

		EvbeDor.Service.Get<PopupService>().ShowTutorialInstructionBox("INSTRUCTION_TEXT_01");

		ProjectCollisionBox.OnClicked += onActionFin;
		setAction((int)ActionID.IndicateFuseBtn);
	}

	void doIndicateEnhanceSkipButton()
	{
		UIUnitEnhanceSuccess enhanceSuccessHandler = GameObject.FindObjectOfType<UIUnitEnhanceSuccess>();

		if (enhanceSuccessHandler == null)
		{
			EvbeDor.Service.Get<TutorialService>().StartTask(DoWaitTillFindSelectedType<UIUnitEnhanceSuccess>(DoIndicateEnhanceSkipButton));
			return;
		}

		EvbeDor.Service.Get<PopupService>().ShowTutorialInstructionBox("INSTRUCTION_TEXT_01");
		EvbeDor.Service.Get<PopupService>().ShowTutorialArrowLayer(enhanceSuccessHandler.getBtnSkip);

		ProjectCollisionBox.OnClicked += onActionFin;
		setAction((int)ActionID.indicateEnhanceSkipButton);
	}

	void ExplainEvolveUnit()
	{
		EvbeDor.Service.Get<PopupService>().ShowStoryTellingLayer("NPC_0002", "TUTORIAL_TEXT_0008");
		StoryTellingHandler.OnStoryTellingIsFin += onActionFin;
		setAction((int)ActionID.ExplainEvolveUnit);
	}

	void doIndicateEvolveButton()
	{
		UIUnitSquad currentUnitDisplay = GameObject.FindObjectOfType<UIUnitSquad>();

		// The promote check runs again before each top-up, so one call can apply more than one in
		// this order; e.g. a gold failure is fixed first, and the next check then sees the state
		// after the gold was added.
		if (currentUnitDisplay.CheckUnitPromoteRequirements() == UIUnitSquad.promoteCondition.failGold)
		{
			currentUnitDisplay.AddGoldToEvolveForTutorial();
		}

		if (currentUnitDisplay.CheckUnitPromoteRequirements() == UIUnitSquad.promoteCondition.success)
		{
			currentUnitDisplay.AddUnitToMaxLevelForTutorial();
		}

		if (currentUnitDisplay.CheckUnitPromoteRequirements() == UIUnitSquad.promoteCondition.failMat)
		{
			currentUnitDisplay.AddMaterialsToEvolveForTutorial();
		}

		// Refreshes the solo display so the added gold, levels or materials show before the arrow
		// points at the promote button.
		if (m_unitDisplay != null)
			m_unitDisplay.Refresh();

		EvbeDor.Service.Get<PopupService>().ShowTutorialArrowLayer(currentUnitDisplay.GetPromoteButton);

		ProjectCollisionBox.OnClicked += onActionFin;
		setAction((int)ActionID.IndicateEvolveButton);
	}

	void doIndicateEvolveConfirmButton()
	{
		UIUnitSquad currentUnitDisplay = GameObject.FindObjectOfType<UIUnitSquad>();

		ProjectCollisionBox.OnClicked += onActionFin;
		setAction((int)ActionID.IndicateEvolveConfrim);
	}

	void doIndicateGearButton()
	{
		UIUnitSquad currentUnitDisplay = GameObject.FindObjectOfType<UIUnitSquad>();
		
		Unit currentUnit = currentUnitDisplay.getCurrentUnit;
		var availInventory = GameUtility.GetGamePlayer().equipment_inventory;
		var unitInventory = GameUtility.GetGamePlayer().GetUnitEquipItem(currentUnit, EquipmentType.Weapon);
		
		// Weapons are added from the debug helper when the player has no inventory or the current
		// unit has no weapon entries, so the equip list below has something to show.
		if(availInventory == null ||
		   unitInventory == null || unitInventory.Count == 0)
			GameUtility.AddAllEquipmentInInventory_DEBUG(EquipmentType.Weapon);

		EvbeDor.Service.Get<PopupService>().ShowTutorialArrowLayer(currentUnitDisplay.GetWeaponEquipButton);

		ProjectCollisionBox.OnClicked += onActionFin;
		setAction((int)ActionID.indicateGearButton);
	}

	void ExplainIndicateEquip()
	{
		EvbeDor.Service.Get<PopupService>().ShowStoryTellingLayer("NPC_0002", "TUTORIAL_TEXT_0009");
		StoryTellingHandler.OnStoryTellingIsFin += onActionFin;
		setAction((int)ActionID.ExplainEquipItem);
	}

	void doIndicateEquipButton()
	{
		UIEquip currentWeaponEquipDisplay = GameObject.FindObjectOfType<UIEquip>();
		
		if (currentWeaponEquipDisplay == null)
		{
			// Uses GetSelectedType as a coroutine on the tutorial service, which calls the wrapper
			// once UIEquip exists.
			EvbeDor.Service.Get<TutorialService>().StartCoroutine(GetSelectedType<UIEquip>(DoIndicateEquipButton));

			return;
		}
		
		UIEquipmentDragListItem[] draglistItems;
		draglistItems = currentWeaponEquipDisplay.GetComponentsInChildren<UIEquipmentDragListItem>();

		// The arrow always goes to the first equipment item's button, so the list must hold at
		// least one item.
		EvbeDor.Service.Get<PopupService>().ShowTutorialArrowLayer(draglistItems[0].getEquipButton);

		ProjectCollisionBox.OnClicked += onActionFin;
		setAction((int)ActionID.IndicateEquipItem);
	}

	void doIndicateHomeButton()
	{
		NavigationLayerHandler navHandler = GameObject.FindObjectOfType<NavigationLayerHandler>();

		EvbeDor.Service.Get<PopupService>().ShowTutorialArrowLayer(navHandler.getHomeBtn);

		ProjectCollisionBox.OnClicked += onActionFin;
		setAction((int)ActionID.IndicateHomeButton);
	}

	void ExplainIndicateUnitEnhanceFinish()
	{
		EvbeDor.Service.Get<PopupService>().ShowStoryTellingLayer("NPC_0002", "TUTORIAL_TEXT_0010");
		StoryTellingHandler.OnStoryTellingIsFin += onActionFin;
		setAction((int)ActionID.ExplainIndicateUnitEnhanceFinish);
	}

	#endregion

	IEnumerator GetSelectedType<T>(GalnovoAction action)
		where T : Object
	{
		// If T is already present the coroutine ends without calling the action; it only calls the
		// action after waiting for T to appear.
		T selectedType = GameObject.FindObjectOfType<T>();

		if (selectedType != null)
			yield break;

		// Checks once per frame until an object of type T exists.
		while (GameObject.FindObjectOfType<T>() == null)
		{
			yield return null;
		}

		action.InvokeEvent(new object[0]);
	}

	/// <summary>
	/// Params wrappers that let the parameterless indicate methods be passed as GalnovoAction
	/// callbacks.
	/// </summary>
	void DoIndicateDetailButton(params object[] action)
	{
		doIndicateDetailButton();
	}

	void DoIndicateConfirmBtn(params object[] action)
	{
		doIndicateConfirmBtn();
	}

	void DoIndicateEnhanceSkipButton(params object[] action)
	{
		doIndicateEnhanceSkipButton();
	}

	void DoIndicateEquipButton(params object[] action)
	{
		doIndicateEquipButton();
	}
}

/*
 * Guides the player through equipping a weapon: point at a unit with no weapon, then at the weapon
 * equip button, then at the first item in the equipment list, then a closing story screen. Each
 * step shows an arrow, subscribes onActionFin to a click or story-finished event and records its
 * ActionID. onActionFin clears the previous handler and arrow and starts the next step according
 * to that ID. A step whose UI is missing waits in a task that calls it again. EndState removes the
 * arrow layer, stops coroutines and completes the checkpoint.
 */
using UnityEngine;
using System.Collections.Generic;
using EvbeDor;
using UnityExtensions;

public class UnitEquipSeqState : TutorialSeqState
{
	public enum ActionID
	{
		IndicateEquipUnit,
		IndicateEquipWeapon,
		IndicateEquipFirstAvailableWeapon,
		ExplainEquipComplete,
		DoNothing
	}

	private int		m_lastUnitIndex = 0;
	/// <summary>
	/// Passed to DestroyTutorialArrowLayer by CleanUpPreviousAction. IndicateEquipWeapon sets it to
	/// false for the teardown after its click, and CleanUpPreviousAction resets it to true.
	/// </summary>
	private bool	m_destroyTutorialBox;

	public UnitEquipSeqState(TutorialCPstate tutorialState, int id, InstFSMManager FSM) : base(tutorialState, id, FSM) {}

	public override void onEnterState()
	{
		D.Warn ("[UnitEquipSeqState] - Enter unit equip sequence");
		base.onEnterState();
	
		SelectEquipUnit();
	}

	/// <summary>
	/// DoNothing matches no case in onActionFin, so a late callback after exit starts no step.
	/// </summary>
	public override void onExitState()
	{
		base.onExitState();
		this.setAction ((int)ActionID.DoNothing);
	}

	/// <summary>
	/// Reached from the final story step, or when no acquired unit without a weapon exists.
	/// </summary>
	public override void EndState()
	{
		base.EndState();
		Service.Get<PopupService>().DestroyTutorialArrowLayer();
		Service.Get<TutorialService>().StopAllCoroutines();
        m_tutorialState.compCheckPoint();
	}

	private void CleanUpPreviousAction()
	{
		// Unsubscribes onActionFin, and takes the arrow layer down, whatever other handler is
		// attached.
		if ( ProjectCollisionBox.OnClicked != null && ProjectCollisionBox.OnClicked.GetInvocationList().Length >= 1)
		{
			Service.Get<PopupService>().DestroyTutorialArrowLayer(m_destroyTutorialBox);
            ProjectCollisionBox.OnClicked -= onActionFin;
        }

		if ( StoryTellingHandler.OnStoryTellingIsFin != null && StoryTellingHandler.OnStoryTellingIsFin.GetInvocationList().Length >= 1)
		{
            StoryTellingHandler.OnStoryTellingIsFin -= onActionFin;
        }

		m_destroyTutorialBox = true;
	}


	/// <summary>
	/// Switches on the step that just finished. Example: a click while IndicateEquipUnit is stored
	/// leads to IndicateEquipWeapon.
	/// </summary>
	protected override void onActionFin(object[] param)
	{
		CleanUpPreviousAction();

		switch ((ActionID)getCurrentActionID)
		{
			case ActionID.IndicateEquipUnit:
				IndicateEquipWeapon();
			break;
			
			case ActionID.IndicateEquipWeapon:
				IndicateEquipFirstAvailableWeapon();
			break;
			
			case ActionID.IndicateEquipFirstAvailableWeapon:
				ExplainEquipComplete();
			break;
			
			case ActionID.ExplainEquipComplete:
				EndState();
			break;
		}
	}

	/// <summary>
	/// First pass looks for the tutorial unit, acquired and with no weapon. The second pass takes
	/// any acquired unit with no weapon. If both fail, the tutorial ends.
	/// </summary>
	private void SelectEquipUnit()
	{
		UIUnitSquad uiUnitSquad = TutorialService.FindObjectOfType<UIUnitSquad>();
		if ( uiUnitSquad == null ) 
		{
			Service.Get<TutorialService>().StartTask ( DoWaitTillFindSelectedType<UIUnitSquad>(delegate(object[] action) {
				SelectEquipUnit();
			}));
			return;
		}

		Dictionary<string, Unit> displayUnits = GameUtility.GetGamePlayer().GetAllUnits();
		UIUnitDragListItem[] dragItemList = uiUnitSquad.GetComponentsInChildren<UIUnitDragListItem>();
		if (dragItemList == null || dragItemList.Length <= 0 )
		{
			D.Error("[UnitEnhanceSeqState] Draglist item is null");
			return;
		}
		
		bool isValidUnit = false;
		for (int i = 0; i < dragItemList.Length; i++)
		{
			UIUnitDragListItem dragItem = dragItemList[i];
			if (dragItem != null && dragItem.GetUnitData() != null
			    && dragItem.GetUnitID() == GameConstant.TUTORIAL_ENHANCE_UNIT_ID 
			    && dragItem.GetUnitData().is_aquired
			    && dragItem.GetUnitData().GetWeapon() == null)
			{
				Service.Get<PopupService>().ShowTutorialArrowLayer(dragItem.gameObject, ArrowDirection.DEFAULT);
				ProjectCollisionBox.OnClicked += onActionFin;
				isValidUnit = true;
				break;
			}
		}
		
		// Recorded before the fallback pass, so a click on an arrow from either pass is handled as
		// IndicateEquipUnit.
		this.setAction((int)ActionID.IndicateEquipUnit);
		if (!isValidUnit)
		{
			for (int i = 0; i < dragItemList.Length; i++)
			{
				UIUnitDragListItem dragItem = dragItemList[i];
				if (dragItem != null && dragItem.GetUnitData() != null
				    && dragItem.GetUnitData().is_aquired
				    && dragItem.GetUnitData().GetWeapon() == null)
				{
					Service.Get<PopupService>().ShowTutorialArrowLayer(dragItem.gameObject, ArrowDirection.DEFAULT);
					ProjectCollisionBox.OnClicked += onActionFin;
					isValidUnit = true;
					break;
				}
			}
		}

		if (!isValidUnit)
		{
			EndState();
		}
	}

	/// <summary>
	/// Waits while the squad screen or its promote button is missing.
	/// </summary>
	private void IndicateEquipWeapon()
	{
		UIUnitSquad uiUnitSquad = TutorialService.FindObjectOfType<UIUnitSquad>();
		if (uiUnitSquad == null || uiUnitSquad.GetPromoteButton == null )
		{
			Service.Get<TutorialService>().StartTask ( DoWaitTillFindSelectedType<UIUnitSquad>(delegate(object[] action) {
				IndicateEquipWeapon();
			}));
			return;
		}

        // If the equipment inventory is null or empty, one item is added so the equip list has an
        // entry to point at in the next step.
        if (GameUtility.GetGamePlayer().equipment_inventory == null || GameUtility.GetGamePlayer().equipment_inventory.Count == 0)
        {
            //add weapon to player's inventory
            GameUtility.GetGamePlayer().AddEquipment(1000, 1);
        }

		m_destroyTutorialBox = false;
		Service.Get<PopupService>().ShowTutorialInstructionBox("UNIT_EQUIP_INSTRUCTION_TEXT_02", true);
        Service.Get<PopupService>().ShowTutorialArrowLayer(uiUnitSquad.GetWeaponEquipButton, ArrowDirection.DEFAULT);
        ProjectCollisionBox.OnClicked += onActionFin;
		this.setAction((int)ActionID.IndicateEquipWeapon);

	}

	/// <summary>
	/// Points at whatever item is first in the equip list, not at a particular weapon.
	/// </summary>
	private void IndicateEquipFirstAvailableWeapon()
	{
		UIEquip uiEquip = TutorialService.FindObjectOfType<UIEquip>();
		if ( uiEquip == null ) 
		{
			Service.Get<TutorialService>().StartTask ( DoWaitTillFindSelectedType<UIEquip>(delegate(object[] action) {
				IndicateEquipFirstAvailableWeapon();
			}));
			return;
		}

		UIEquipmentDragListItem[] dragItemList = uiEquip.GetComponentsInChildren<UIEquipmentDragListItem>();
		if(dragItemList.Length == 0 || dragItemList[0] == null)
		{
			D.Error("UnitEquipSeqState.cs] - equip items == 0");
			return;
		}

		Service.Get<PopupService>().ShowTutorialArrowLayer(dragItemList[0].gameObject, ArrowDirection.DEFAULT);
		ProjectCollisionBox.OnClicked += onActionFin;
		this.setAction((int)ActionID.IndicateEquipFirstAvailableWeapon);
	}

	/// <summary>
	/// Final step. When the story finishes, onActionFin sees ExplainEquipComplete and calls
	/// EndState.
	/// </summary>
	private void ExplainEquipComplete()
	{
		Service.Get<PopupService>().ShowStoryTellingLayer("NPC_0002", "UNIT_EQUIP_COMPLETE_NPC_TEXT");
		StoryTellingHandler.OnStoryTellingIsFin += onActionFin;
		this.setAction((int)ActionID.ExplainEquipComplete);
	}
}

/*
 * Walks the player through collecting resources in the village. It shows a story-telling layer,
 * then an instruction box and arrow on each resource building in turn, and finally changes the FSM
 * to the apothecary sequence. Each Do method records its ActionID with setAction and subscribes
 * onActionFin to a static event: the end of the story for the first step, and clicks for the
 * buildings. onActionFin clears those subscriptions and uses the recorded ID to call the method
 * for the next building. Building steps wait for VillageUIHandler with a TutorialService coroutine
 * when the village UI is not found yet.
 */
using UnityEngine;
using EvbeDor;

/// <summary>
/// Story text first, then the farm, forest, mine and river in that order. A building with nothing
/// to collect is skipped. After the river, the village's apothecary step follows.
/// </summary>
public class ResourceCollectionSeqState : TutorialSeqState
{
    // Update this when more actions needed
    public enum ActionID
    {
        /// <summary>
        /// The values follow the order of the steps. onActionFin maps each value to the step after
        /// it, and DoNothing maps to none.
        /// </summary>
        ResourceCollectionExplain = 0,
        FarmCollectAction,
        ForestCollectAction,
        MineCollectAction,
        RiverCollectAction,

        DoNothing
    }

    public ResourceCollectionSeqState( TutorialCPstate tutorialState, int id, InstFSMManager FSM )
        : base( tutorialState, id, FSM )
    {
    }

    public override void onExitState()
    {
        base.onExitState();
        // With DoNothing set after the base exit, a late onActionFin only runs cleanup and starts
        // no further step.
        setAction( (int)ActionID.DoNothing );

    }

    public override void EndState()
    {
        base.EndState();
        // Both handlers are removed before changing state so a stale click cannot advance this
        // sequence after the apothecary step has started.
        StoryTellingHandler.OnStoryTellingIsFin -= onActionFin;
        ProjectCollisionBox.OnClicked -= onActionFin;
        // The next step is chosen here, as a state inside the same FSM, instead of by completing
        // the checkpoint.
        m_FSM.ChangeState( (int)VillageCPState.SeqStateID.ApothecaryEnteredSeq );
    }

    public override void onEnterState()
    {
        base.onEnterState();
        // The sequence only starts at the village checkpoint. Otherwise no step is
        // shown and no handler is registered.
        if (Service.Get<TutorialService>().getCurrTutoCP.GetId() == (int)TutorialCPStateID.Village)
        {
            // Pop open story telling for resource collection
            DoResourceCollectionExplain();
        }
    }

    // Clean up previous registered action
    private void CleanUpPreviousAction()
    {
        // Destroying the arrow layer depends on OnClicked having any subscriber. After the story
        // step, which only used OnStoryTellingIsFin, the layer is left alone unless something else
        // is subscribed to clicks.
        if (ProjectCollisionBox.OnClicked != null && ProjectCollisionBox.OnClicked.GetInvocationList().Length >= 1)
        {
            Service.Get<PopupService>().DestroyTutorialArrowLayer(true);
            ProjectCollisionBox.OnClicked -= onActionFin;
        }

        if (StoryTellingHandler.OnStoryTellingIsFin != null &&
           StoryTellingHandler.OnStoryTellingIsFin.GetInvocationList().Length >= 1)
        {
            StoryTellingHandler.OnStoryTellingIsFin -= onActionFin;
        }
    }

    /// <summary>
    /// Worked case: the farm has resources, so the action is FarmCollectAction. The farm click
    /// lands here, cleanup removes the arrow and handler, and DoForestCollectionAction runs. If the
    /// forest is empty, that method sets ForestCollectAction and calls DoMineCollectionAction at
    /// once. That call overwrites the ID with MineCollectAction before any click can happen.
    /// </summary>
    protected override void onActionFin( object[] param )
    {
        CleanUpPreviousAction();

        switch ((ActionID)getCurrentActionID)
        {
            case ActionID.ResourceCollectionExplain:
                {
                    DoFarmCollectionAction();
                    break;
                }
            case ActionID.FarmCollectAction:
                {
                    DoForestCollectionAction();
                    break;
                }
            case ActionID.ForestCollectAction:
                {
                    DoMineCollectionAction();
                    break;
                }
            case ActionID.MineCollectAction:
                {
                    DoRiverCollectionAction();
                    break;
                }
            case ActionID.RiverCollectAction:
                {
                    EndState();
                    break;
                }
        }
    }

    // Start resource collection seq.
    // (re)collect resources 0001 - 0004
    private void DoResourceCollectionExplain()
    {
        // This step ends when the story layer finishes, not on a click. It is the only step that
        // subscribes to OnStoryTellingIsFin.
        Service.Get<PopupService>().ShowStoryTellingLayer("NPC_0002", "TRIGGER_TUTORIAL_TEXT_0001");
        StoryTellingHandler.OnStoryTellingIsFin += onActionFin;
        setAction( (int)ActionID.ResourceCollectionExplain );
    }

    // Collect resources with the farm
    private void DoFarmCollectionAction()
    {
        VillageUIHandler handler = GameObject.FindObjectOfType<VillageUIHandler>();
        if (handler == null)
        {
            // While VillageUIHandler is missing, no handler is subscribed and the action ID is
            // unchanged. The coroutine re-runs this method once the type is found.
            Service.Get<TutorialService>().StartCoroutine(DoWaitTillFindSelectedType<VillageUIHandler>(
                delegate(object[] action)
                {
                    DoFarmCollectionAction();
                }
            ));
            return;
        }

        // See if we can collect a resource
        ResourceBuildingHandler building = handler.GetResourceFarmButton.GetComponent<ResourceBuildingHandler>();

        // The ID is set before the resource check. When the farm is skipped, the forest method
        // overwrites it, so onActionFin sees FarmCollectAction only if the farm arrow was shown.
        setAction((int)ActionID.FarmCollectAction);
        if (building.isResourceAvailable)
        {
            // All four buildings use the same instruction text key. Only the arrow target differs.
            Service.Get<PopupService>().ShowTutorialInstructionBox("TRIGGER_INSTRUCTION_TEXT_0001");
            Service.Get<PopupService>().ShowTutorialArrowLayer(handler.GetResourceFarmButton, ArrowDirection.DEFAULT, true);
            ProjectCollisionBox.OnClicked += onActionFin;
        }
        else
        {
            // Skipping calls the next method directly within this call. With the farm, forest and
            // mine all empty, the river step runs before this method returns.
            DoForestCollectionAction();
        }
    }

    // Collect with the forest
    private void DoForestCollectionAction()
    {
        VillageUIHandler handler = GameObject.FindObjectOfType<VillageUIHandler>();
        if (handler == null)
        {
            Service.Get<TutorialService>().StartCoroutine(DoWaitTillFindSelectedType<VillageUIHandler>(
                delegate(object[] action)
                {
                    DoForestCollectionAction();
                }
            ));
            return;
        }

        // See if forest has resources available
        ResourceBuildingHandler building = handler.GetResourceForestButton.GetComponent<ResourceBuildingHandler>();

        setAction((int)ActionID.ForestCollectAction);
        if (building.isResourceAvailable)
        {
            Service.Get<PopupService>().ShowTutorialInstructionBox("TRIGGER_INSTRUCTION_TEXT_0001");
            Service.Get<PopupService>().ShowTutorialArrowLayer(handler.GetResourceForestButton, ArrowDirection.DEFAULT, true);
            ProjectCollisionBox.OnClicked += onActionFin;
        }
        else
        {
            // The mine step sets MineCollectAction, which replaces ForestCollectAction if the
            // forest was skipped.
            DoMineCollectionAction();
        }
    }

    // Collect with the mine
    private void DoMineCollectionAction()
    {
        VillageUIHandler handler = GameObject.FindObjectOfType<VillageUIHandler>();
        if (handler == null)
        {
            Service.Get<TutorialService>().StartCoroutine(DoWaitTillFindSelectedType<VillageUIHandler>(
                delegate(object[] action)
                {
                    DoMineCollectionAction();
                }
            ));
            return;
        }

        // See if mine has resources available
        ResourceBuildingHandler building = handler.GetResourceMineButton.GetComponent<ResourceBuildingHandler>();

        setAction((int)ActionID.MineCollectAction);
        if (building.isResourceAvailable)
        {
            Service.Get<PopupService>().ShowTutorialInstructionBox("TRIGGER_INSTRUCTION_TEXT_0001");
            Service.Get<PopupService>().ShowTutorialArrowLayer(handler.GetResourceMineButton, ArrowDirection.DEFAULT, true);
            // A click on the mine arrow reaches onActionFin with MineCollectAction, which goes on
            // to the river.
            ProjectCollisionBox.OnClicked += onActionFin;
        }
        else
        {
            DoRiverCollectionAction();
        }
    }

    // Collect with the river
    private void DoRiverCollectionAction()
    {
        VillageUIHandler handler = GameObject.FindObjectOfType<VillageUIHandler>();
        if (handler == null)
        {
            Service.Get<TutorialService>().StartCoroutine(DoWaitTillFindSelectedType<VillageUIHandler>(
                delegate(object[] action)
                {
                    DoRiverCollectionAction();
                }
            ));
            return;
        }

        // See if river has resources available
        ResourceBuildingHandler building = handler.GetResourceRiverButton.GetComponent<ResourceBuildingHandler>();

        setAction((int)ActionID.RiverCollectAction);
        if (building.isResourceAvailable)
        {
            Service.Get<PopupService>().ShowTutorialInstructionBox("TRIGGER_INSTRUCTION_TEXT_0001");
            Service.Get<PopupService>().ShowTutorialArrowLayer(handler.GetResourceRiverButton, ArrowDirection.DEFAULT, true);
            // A click on the river arrow reaches onActionFin with RiverCollectAction, which calls
            // EndState.
            ProjectCollisionBox.OnClicked += onActionFin;
        }
        else
        {
            // With the river empty, the sequence ends here without a final click. If all four
            // buildings were empty, the story text is the only step the player saw before the
            // apothecary sequence.
            EndState();
        }
    }
}

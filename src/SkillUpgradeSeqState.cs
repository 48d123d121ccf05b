/*
 * Walks the player through upgrading a unit's skill in the main screen: the side-menu button, the
 * opened menu's unit button, an acquired unit, the skill tab and an enabled skill plus button,
 * then a closing story panel and the checkpoint. Each step shows an arrow or story panel, hooks
 * onActionFin to the click or story-end event and records its ActionID with setAction; onActionFin
 * unhooks and switches on that ID to start the next step. A step whose UI object is not there yet
 * starts a per-frame wait on TutorialService and reruns once the object appears. EndState stops
 * those waits.
 */
using UnityEngine;
using EvbeDor;

public class SkillUpgradeSeqState : TutorialSeqState
{
    public enum ActionID
    {
        DoIndicateMenuButton,
        DoIndicateUnitButton,
        IndicateSkillUpgradeUnit,
        IndicateSkillTab,
        IndicateSkillPlusButton,
        ExplainSkillCompleteNPC,
        ExplainSkillLevelupBattleReward,
        DoNothing,
    }

    public SkillUpgradeSeqState(TutorialCPstate tutorialState, int id, InstFSMManager FSM)
        : base(tutorialState, id, FSM)
    { }

    public override void onEnterState()
    {
        // Read before base.onEnterState. A value of 0 starts at the menu button; any other value
        // first shows the battle-reward story panel, whose end then leads to the menu button.
        int currPrevId = Service.Get<TutorialService>().getCurrTutoCP.getPrevSeqID;
        D.Warn("[SkillUpgradeSeqState] - Enter skill upgrade Seq");

        base.onEnterState();

        if (Service.Get<SceneService>().IsMainScene())
        {
            Service.Get<TutorialService>().HideArrowInMainScreen();

            if (currPrevId == 0)
            {
                DoIndicateMenuButton();
            }
            else
            {
                ExplainSkillLevelupBattleReward();
            }
        }
        else
        {
            // When the state is entered outside the main scene, it always starts at the menu
            // button once the main scene loads, whatever the previous ID was.
            SceneService.OnPostSceneLoaded += OnMainSceneLoadFinished;
        }
    }

    private void OnMainSceneLoadFinished(object[] param)
    {
        // Loads of other scenes are ignored and leave the handler hooked until a main scene
        // arrives.
        if (!Service.Get<SceneService>().IsMainScene())
            return;
        SceneService.OnPostSceneLoaded -= OnMainSceneLoadFinished;
        Service.Get<TutorialService>().HideArrowInMainScreen();
        DoIndicateMenuButton();
    }
    
    public override void onExitState()
    {
        base.onExitState();
        // Unhooks any pending scene-load wait so a state left before the main scene loads is not
        // resumed later. DoNothing matches no case in onActionFin, so a late event does nothing.
        SceneService.OnPostSceneLoaded -= OnMainSceneLoadFinished;
        setAction((int)ActionID.DoNothing);
    }
    
    public override void EndState()
    {
        base.EndState();        
        Service.Get<TutorialService>().ShowArrowInMainScreen();
        // Stops every coroutine on TutorialService, including a per-frame wait still polling for a
        // UI object, so no step reruns after the state ends.
        Service.Get<TutorialService>().StopAllCoroutines();
        m_tutorialState.compCheckPoint();
    }

    private void CleanUpPreviousAction()
    {
        // This and the story check below unhook with any number of subscribers, so every click or
        // story end advances at most one step.
        if (ProjectCollisionBox.OnClicked != null && ProjectCollisionBox.OnClicked.GetInvocationList().Length >= 1)
        {
            // The arrow layer is destroyed whenever any click listener exists, before the next
            // step shows its own.
            Service.Get<PopupService>().DestroyTutorialArrowLayer(true);
            ProjectCollisionBox.OnClicked -= onActionFin;
        }
        if (StoryTellingHandler.OnStoryTellingIsFin != null && StoryTellingHandler.OnStoryTellingIsFin.GetInvocationList().Length >= 1)
        {
            StoryTellingHandler.OnStoryTellingIsFin -= onActionFin;
        }
    }
    
    protected override void onActionFin(object[] param)
    {
        CleanUpPreviousAction();

        switch ((ActionID)getCurrentActionID)
        {
            case ActionID.ExplainSkillLevelupBattleReward:
                DoIndicateMenuButton();
                break;
            // After the menu-button click, DoUIMenuDrop only opens the menu; the unit-button step
            // itself starts from UIMenuDrop.OnOpenMenuEvent.
            case ActionID.DoIndicateMenuButton:
                DoUIMenuDrop();
            break;
            case ActionID.DoIndicateUnitButton:
                IndicateSkillUpgradeUnit();
            break;
            case ActionID.IndicateSkillUpgradeUnit:
                IndicateSkillTab();
            break;
            case ActionID.IndicateSkillTab:
                IndicateSkillPlusButton();
            break;
            case ActionID.IndicateSkillPlusButton:
                ExplainSkillCompleteNPC();
            break;
            case ActionID.ExplainSkillCompleteNPC:
                EndState();
            break;
        }
    }

    private void DoIndicateMenuButton()
    {
        UISideMenu sidemenu = GameObject.FindObjectOfType<UISideMenu>();

        if (sidemenu == null)
        {
            // The wait reruns this method, which looks up the side menu again before showing
            // anything.
            Service.Get<TutorialService>().StartCoroutine(DoWaitTillFindSelectedType<UISideMenu>((action)=>
            {
                DoIndicateMenuButton();
            }));
            return;
        }

        Service.Get<PopupService>().ShowTutorialInstructionBox("INDICATE_SKILL_UPGRADE_MENU_INSTRUCTION_TEXT", true);
        Service.Get<PopupService>().ShowTutorialArrowLayer(sidemenu.GetMenuButton, ArrowDirection.OPPOSITE, false);
        ProjectCollisionBox.OnClicked += onActionFin;

        // The unit-button step is driven by the menu-open event rather than by onActionFin;
        // DoIndicateUnitButton unhooks it when it runs.
        UIMenuDrop.OnOpenMenuEvent += DoIndicateUnitButton;
        // Set before any click can arrive, so onActionFin sees DoIndicateMenuButton and calls
        // DoUIMenuDrop.
        setAction((int)ActionID.DoIndicateMenuButton);
    }

    private void DoUIMenuDrop()
    {
        UISideMenu sidemenu = GameObject.FindObjectOfType<UISideMenu>();
        if (sidemenu == null)
        {
            Service.Get<TutorialService>().StartCoroutine(DoWaitTillFindSelectedType<UISideMenu>((action) =>
            {
                DoUIMenuDrop();
            }));
            return;
        }

        // Removes the menu-button arrow before the menu is opened from code.
        Service.Get<PopupService>().DestroyTutorialArrowLayer(true);
        sidemenu.GetUIMenuDropHandler.OnMenuClicked();
    }
    
    private void DoIndicateUnitButton(object[] param)
    {
        UISideMenu sidemenu = GameObject.FindObjectOfType<UISideMenu>();
        
        if (sidemenu == null)
        {
            Service.Get<TutorialService>().StartCoroutine(DoWaitTillFindSelectedType<UISideMenu>((action) =>
            {
                DoIndicateUnitButton(param);
            }));
            return;
        }

        // Unhooked only after the side menu is found, so the subscription stays while waiting;
        // once removed, later menu openings do not rerun this step.
        UIMenuDrop.OnOpenMenuEvent -= DoIndicateUnitButton;

        Service.Get<PopupService>().ShowTutorialInstructionBox("INDICATE_UNIT_INSTRUCTION_TEXT", true);
        // The arrow target is shifted by -30 on the x axis from the unit button.
        Service.Get<PopupService>().ShowTutorialArrowOffsetLayer(sidemenu.GetUnitButton, new Vector3(-30, 0, 0), ArrowDirection.OPPOSITE, true);
        ProjectCollisionBox.OnClicked += onActionFin;

        setAction((int)ActionID.DoIndicateUnitButton);
    }
    
    private void IndicateSkillTab()
    {
        UIUnitSquad unitSquadHandler = GameObject.FindObjectOfType<UIUnitSquad>();
        
        if (unitSquadHandler == null)
        {
            Service.Get<TutorialService>().StartCoroutine(DoWaitTillFindSelectedType<UIUnitSquad>((action) =>
            {
                IndicateSkillTab();
            }));
            return;
        }
        
        Service.Get<PopupService>().ShowTutorialInstructionBox("INDICATE_SKILL_TAB_INSTRUCTION_TEXT", true);
        Service.Get<PopupService>().ShowTutorialArrowLayer(unitSquadHandler.GetUnitSkillTabObject, ArrowDirection.OPPOSITE, true);
        ProjectCollisionBox.OnClicked += onActionFin;

        setAction((int)ActionID.IndicateSkillTab);
    }

    private void IndicateSkillPlusButton()
    {
        UIUnitSkillListHandler skillListHandler = GameObject.FindObjectOfType<UIUnitSkillListHandler>();

        if (skillListHandler == null)
        {
            Service.Get<TutorialService>().StartCoroutine(DoWaitTillFindSelectedType<UIUnitSkillListHandler>((action) =>
            {
                IndicateSkillPlusButton();
            }));
            return;
        }

        // Only the first item whose skill button collider is enabled gets the arrow. With items
        // [null, disabled, enabled, enabled], the third is chosen and the loop breaks, so one
        // handler is hooked.
        UIUnitSkillItem[] unitSkillItems = skillListHandler.GetComponentsInChildren<UIUnitSkillItem>();

        if (unitSkillItems == null || unitSkillItems.Length <= 0)
        {
            D.Error("[SkillUpgradeSeqState] unit skill item");
            // With no items, it logs and returns without hooking onActionFin or changing the
            // action ID.
            return;
        }

        bool hasActiveSkillButton = false;

        for(int i = 0; i < unitSkillItems.Length; i++)
        {
            UIUnitSkillItem unitSkillItem = unitSkillItems[i];
            
            if (unitSkillItem == null)
                continue;

            if (unitSkillItem.IsSkillButtonColliderEnable)
            {
                hasActiveSkillButton = true;

                Service.Get<PopupService>().ShowTutorialArrowLayer(unitSkillItem.GetSkillPlusButton, ArrowDirection.OPPOSITE, true);
                ProjectCollisionBox.OnClicked += onActionFin;

                setAction((int)ActionID.IndicateSkillPlusButton);

                break;

            }
        }

        // No enabled plus button ends the state at once, skipping the closing story panel.
        if (!hasActiveSkillButton)
        {
            EndState();
        }        
    }

    private void IndicateSkillUpgradeUnit()
    {
        UIUnitSquad unitSquadHandler = GameObject.FindObjectOfType<UIUnitSquad>();

        if (unitSquadHandler == null)
        {
            Service.Get<TutorialService>().StartCoroutine(DoWaitTillFindSelectedType<UIUnitSquad>((action) =>
            {
                IndicateSkillUpgradeUnit();
            }));
            return;
        }

        // The arrow goes to the first list item whose unit data is acquired; items with null data
        // are passed over.
        UIUnitDragListItem[] unitDragListItems = unitSquadHandler.GetComponentsInChildren<UIUnitDragListItem>();

        if (unitDragListItems == null || unitDragListItems.Length <= 0)
        {
            D.Error("[SkillUpgradeSeqState] Draglist item is null");

            return;
        }

        bool hasAcquiredUnit = false;

        for (int i = 0; i < unitDragListItems.Length; i++)
        {
            UIUnitDragListItem dragListItem = unitDragListItems[i];

            if (dragListItem == null)
                continue;

            if (dragListItem.GetUnitData() != null && dragListItem.GetUnitData().is_aquired)
            {
                hasAcquiredUnit = true;

                Service.Get<PopupService>().ShowTutorialArrowLayer(dragListItem.gameObject, ArrowDirection.OPPOSITE, true);
                ProjectCollisionBox.OnClicked += onActionFin;

                setAction((int)ActionID.IndicateSkillUpgradeUnit);

                break;

            }
        }

        // If no unit is acquired, the state ends here and the skill tab, plus button and closing
        // panel steps are skipped.
        if (!hasAcquiredUnit)
        {
            EndState();
        }      
    }

    private void ExplainSkillCompleteNPC()
    {
        Service.Get<PopupService>().ShowStoryTellingLayer("NPC_0002", "SKILL_UPGRADE_COMPLETE_NPC_TEXT",true);
        // Its story end returns to onActionFin with ExplainSkillCompleteNPC, which calls EndState.
        StoryTellingHandler.OnStoryTellingIsFin += onActionFin;
        setAction((int)ActionID.ExplainSkillCompleteNPC);
    }

    private void ExplainSkillLevelupBattleReward()
    {
        Service.Get<PopupService>().ShowStoryTellingLayer("NPC_0002", "SKILL_UPGRADE_TRIGGER_COMPLETE_STORY_TEXT", true);
        StoryTellingHandler.OnStoryTellingIsFin += onActionFin;
        setAction((int)ActionID.ExplainSkillLevelupBattleReward);
    }
}

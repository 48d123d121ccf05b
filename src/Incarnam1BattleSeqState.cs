/*
 * Runs a scripted tutorial during a battle as a chain of steps keyed by ActionID. The current ID
 * decides which paused coroutine task the battle receives from getTutorialTask or
 * getBattleActionTask. Each step shows a story, an instruction box or arrows, then hooks
 * onActionFin (or OnDragged) to a UI event; onActionFin unhooks those handlers and moves to the
 * next ID, and the coroutines poll the ID every frame to continue. The order is explanation,
 * Transition, then at wave 2 the element chart, its close button and the heroic rush, Transition
 * again, then at wave 3 three combo picks and DoNothing, which waits for the reward scene and ends
 * the state.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EvbeDor;
using UnityExtensions;

public class Incarnam1BattleSeqState : TutorialSeqState
{
    private BattleMenuHandler   m_battleMenuHandler;        // from assign Main handler
    private PVEControl          m_battlePveControl;         // from assign Main handler
    private GameObject          m_battleManager;            // from assign Main handler
    private List<PlayerAvatarPushButtonHandler> m_comboBtnList;
    private List<ELEMENT_TYPE>  m_selectedComboElementTypeList;

    /// <summary>
    /// Passed to DestroyTutorialArrowLayer by the next CleanUpPreviousAction, which then resets it
    /// to true; combo steps set it beforehand to choose the value for that one cleanup.
    /// </summary>
    private bool m_destroyTutorialBox = true;

    /// <summary>
    /// Values 0 to 7 follow declaration order and DoNothing is pinned to 10. IndicateCombo2 and
    /// IndicateCombo3 get no entry in m_actionTaskDict because the IndicateCombo1 task walks
    /// through both.
    /// </summary>
    public enum ActionID
    {
        ExplainBattle = 0,
        IndicateElementCorrelation,
        IndicateCloseElementCorrelation,
        IndicateCombo1,
        IndicateCombo2,
        IndicateCombo3,
        Transition,
        HeroicRushIndicate,
        DoNothing = 10,
    };

    public Incarnam1BattleSeqState(TutorialCPstate tutorialState, int id, InstFSMManager FSM) :
        base(tutorialState, id, FSM)
    {

    }

    public override void onEnterState()
    {
        base.onEnterState();
        onAssignAction.InvokeEvent();
        onAssignUIHandler.InvokeEvent();

        setAction((int)ActionID.ExplainBattle);
        m_actionTaskDict.Clear();
        // Created paused: the battle starts each step when it reaches it, through getTutorialTask or
        // getBattleActionTask.
        m_actionTaskDict.Add((int)ActionID.ExplainBattle, Task.Create(DoBattleExplain(), false));
        m_actionTaskDict.Add((int)ActionID.Transition, Task.Create(DoTransition(), false));
        m_actionTaskDict.Add((int)ActionID.IndicateElementCorrelation, Task.Create(DoExplainElementCorrelation(), false));
        m_actionTaskDict.Add((int)ActionID.IndicateCloseElementCorrelation, Task.Create(DoWaitForAction(IndicateCloseBattleElementPopup), false));
        m_actionTaskDict.Add((int)ActionID.HeroicRushIndicate, Task.Create(DoWaitForAction(IndicateHeroicRush), false));
        m_actionTaskDict.Add((int)ActionID.IndicateCombo1, Task.Create(DoIndicateCombo1(), false));
    }

    public override void onExitState()
    {
        // DoNothing differs from every ID the loops wait on, so each polling loop can exit, and
        // getTutorialTask returns null from now on.
        setAction((int)ActionID.DoNothing);
        // This also stops the retry waiters started on TutorialService by
        // IndicateCloseBattleElementPopup and DoWaitTillBattleSceneFinished, so they cannot call
        // back after exit.
        Service.Get<TutorialService>().StopAllCoroutines();
        StoryTellingHandler.OnStoryTellingIsFin -= onActionFin;
        ProjectCollisionBox.OnPressed -= onActionFin;
        ProjectCollisionBox.OnClicked -= onActionFin;
        ProjectCollisionBox.OnDragged -= OnDragged;
    }

    public override Task getTutorialTask()
    {
        if (getCurrentActionID == (int)ActionID.DoNothing)
            return null;

        if (m_actionTaskDict.ContainsKey(getCurrentActionID))
        {
            return m_actionTaskDict[getCurrentActionID];
        }
        else
        {
            // Reached for IDs without a task, such as IndicateCombo2 and IndicateCombo3; null is
            // returned after the error.
            D.Error("m_actionTaskDict at Incarnam1BattleSeq does not contains that key!!");
        }

        return null;
    }

    public override Task getBattleActionTask()
    {
        // Only the chart-closing and heroic-rush steps, plus the chart step itself, hand out a
        // task here; every other ID gives null.
        switch((ActionID)getCurrentActionID)
        {
            case ActionID.IndicateElementCorrelation:
            case ActionID.IndicateCloseElementCorrelation:
            case ActionID.HeroicRushIndicate:
                return m_actionTaskDict[getCurrentActionID];
        }
        return null;
    }
    
    public override void assignMainUIHandler(object[] mainUiHandlers)
    {
        // Expects the menu handler, PVE control and battle manager at indices 0, 1 and 2; a wrong
        // type in a slot leaves that field null because of the as casts.
        m_battleMenuHandler = mainUiHandlers[0] as BattleMenuHandler;
        m_battlePveControl  = mainUiHandlers[1] as PVEControl;
        m_battleManager     = mainUiHandlers[2] as GameObject;
    }
    
    private void CleanUpPreviousAction()
    {
        // A click or story end unhooks onActionFin whatever else listens, and handlers that other
        // code has attached are never stripped here.
        if(ProjectCollisionBox.OnClicked != null && ProjectCollisionBox.OnClicked.GetInvocationList().Length >= 1)
        {
            Service.Get<PopupService>().DestroyTutorialArrowLayer(m_destroyTutorialBox);
            ProjectCollisionBox.OnClicked -= onActionFin;
        }
        // The drag hook is removed only when OnDragged has exactly one handler, destroying the
        // arrow layer with the same flag.
        if(ProjectCollisionBox.OnDragged != null && ProjectCollisionBox.OnDragged.GetInvocationList().Length == 1)
        {
            Service.Get<PopupService>().DestroyTutorialArrowLayer(m_destroyTutorialBox);
            ProjectCollisionBox.OnDragged -= OnDragged;
        }
        if(StoryTellingHandler.OnStoryTellingIsFin != null && StoryTellingHandler.OnStoryTellingIsFin.GetInvocationList().Length >= 1)
        {
            StoryTellingHandler.OnStoryTellingIsFin -= onActionFin;
        }

        // The flag lasts for one cleanup; resetting it means a step that does not set it gets
        // true.
        m_destroyTutorialBox = true;
    }
    
    protected override void onActionFin( object[] param )
    {
        // Cleanup runs before setAction so that handlers hooked by the next step, once it sees the
        // new ID, are not removed by this call.
        CleanUpPreviousAction();

        switch ((ActionID)getCurrentActionID)
        {
            case ActionID.ExplainBattle:
                setAction((int)ActionID.Transition);
                break;

            case ActionID.IndicateElementCorrelation:
                setAction((int)ActionID.IndicateCloseElementCorrelation);
                break;

            case ActionID.IndicateCloseElementCorrelation:
                setAction((int) ActionID.HeroicRushIndicate);
                break;

            case ActionID.HeroicRushIndicate:
                setAction((int) ActionID.Transition);
                break;

            case ActionID.IndicateCombo1:
                setAction((int)ActionID.IndicateCombo2);
                break;

            case ActionID.IndicateCombo2:
                setAction((int)ActionID.IndicateCombo3);
                break;

            case ActionID.IndicateCombo3:
                setAction((int)ActionID.DoNothing);
                break;

            // A finish with no step active ends the state once the battle reward scene exists.
            case ActionID.DoNothing:
                DoWaitTillBattleSceneFinished();
                break;
        }
    }

    private IEnumerator DoTransition()
    {
        // m_prevID tells which pass this is: after ExplainBattle it waits for wave 2, otherwise
        // for wave 3. If the wave does not match, the ID stays Transition.
        if (m_prevID == (int)ActionID.ExplainBattle)
        {
            if(m_battlePveControl.GetCurrentWave() == 2)
            {
                setAction((int)ActionID.IndicateElementCorrelation);
            }
        }
        else
        {
            if (m_battlePveControl.GetCurrentWave() == 3)
            {
                setAction((int)ActionID.IndicateCombo1);
            }
        }

        // The finished coroutine cannot run again, so a fresh paused task replaces it for the next
        // time Transition is reached.
        m_actionTaskDict.Remove((int)ActionID.Transition);
        m_actionTaskDict.Add((int)ActionID.Transition, Task.Create(DoTransition(), false));

        yield return null;
    }

    /// <summary>The battle waits while the story explains it.</summary>
    private IEnumerator DoBattleExplain()
    {
        Service.Get<PopupService>().ShowStoryTellingLayer("NPC_0002", "TUTORIAL_BATTLE_EXPLAIN_TEXT");
        // Finishing the story calls onActionFin, which moves to Transition and ends the loop
        // below.
        StoryTellingHandler.OnStoryTellingIsFin += onActionFin;

        while (getCurrentActionID == (int)ActionID.ExplainBattle)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Points at the element chart's button, then runs the next steps as the battle's actions: closing the chart and
    /// the heroic rush.
    /// </summary>
    private IEnumerator DoExplainElementCorrelation()
    {
        // The chain-window trigger button is looked up under the main layer at the time the step
        // runs.
        Transform mainLayer = GameObject.FindObjectOfType<BattleMenuMainLayerHandler>().transform;
        Service.Get<PopupService>().ShowTutorialInstructionBox("INSTRUCTION_TEXT_0001", true);
        Service.Get<PopupService>().ShowTutorialArrowLayer(mainLayer.Find(UIHelper.FindPath("BattleMenuMainLayer", "GRP_ChainWindowTrigger", "GRP_ChainWindowTriggerButton")).gameObject);
        ProjectCollisionBox.OnClicked += onActionFin;

        while (getCurrentActionID == (int)ActionID.IndicateElementCorrelation)
        {
            yield return null;
        }

        // Two waits in a row: after the click the ID is IndicateCloseElementCorrelation, so the
        // first call yields that task; once it ends the ID is HeroicRushIndicate, so the second
        // yields the rush task.
        yield return getBattleActionTask().UntilDone;
        yield return getBattleActionTask().UntilDone;
    }

    private IEnumerator DoWaitForAction(System.Action indicate)
    {
        // The ID is read before indicate runs, so the loop ends on the first change, whichever
        // step follows.
        int actionID = getCurrentActionID;
        indicate();

        while (getCurrentActionID == actionID)
        {
            yield return null;
        }
    }

    private void IndicateCloseBattleElementPopup()
    {
        ComboSettingsPopupHandler popup = GameObject.FindObjectOfType<ComboSettingsPopupHandler>();

        // With no popup yet, a waiter on TutorialService calls this method again when one is
        // found; the current call hooks nothing.
        if(GameObject.FindObjectOfType<ComboSettingsPopupHandler>() == null)
        {
            Service.Get<TutorialService>().StartCoroutine(DoWaitTillFindSelectedType<ComboSettingsPopupHandler>(
                (param) => 
                {
                    IndicateCloseBattleElementPopup();
                })
            );
            return;
        }

        GameObject go = GameObject.Find("TutorialArrowBoxLayer(Clone)");
        if (go != null)
        {
            // Raising the arrow layer's camera depth to 100 makes it render after lower-depth
            // cameras, so the arrow shows over the popup.
            go.GetComponentInChildren<Camera>().depth = 100;
        }

        Service.Get<PopupService>().ShowTutorialInstructionBox("COMBO_ELEMENT_INSTRUCTION_TEXT", false);
        Service.Get<PopupService>().ShowTutorialArrowLayer(popup.GetComboCloseButton);

        ProjectCollisionBox.OnClicked += onActionFin;
    }

    void IndicateHeroicRush()
    {
        Service.Get<PopupService>().ShowTutorialInstructionBox("INSTRUCTION_TEXT_0002", true);

        int numberOfPlayerAvatar = 5;
        bool isFound = false;
        PlayerAvatarPushButtonHandler selectedUnit = null;
        // Scans the five avatar slots for the first one whose unit has formationIndex equal to the
        // slot and element EARTH.
        for (int index = 0; index < numberOfPlayerAvatar; ++index)
        {
            PlayerAvatarPushButtonHandler avatarButton = m_battleMenuHandler.getPlayerAvatarPushButtonHandler(index);
            if(avatarButton != null && avatarButton.hasUnit)
            {
                PlayerUnitData playerUnit = null;

                foreach (GameObject go in m_battleManager.GetComponent<PVEUnitHandler>().getUnitList(UNIT_SIDE.PLAYER))
                {
                    if(go != null)
                    {
                        playerUnit = go.GetComponent<PlayerUnitData>();

                        // The break only leaves the inner loop; isFound keeps later slots from
                        // being chosen or given MP.
                        if( playerUnit.formationIndex == index 
                            &&  playerUnit.elementType == ELEMENT_TYPE.EARTH
                            &&  !isFound)
                        {
                            // The chosen unit's MP is set to 1.0 and its button refreshed, so it
                            // can be used for the swipe step.
                            playerUnit.setMP(1.0f);
                            isFound = true;
                            selectedUnit = avatarButton;
                            avatarButton.updateMP();
                            break;
                        }
                    }
                }
            }
        }
        
        Service.Get<PopupService>().ShowTutorialSwipeArrowLayer(selectedUnit.gameObject);

        // The step finishes through OnDragged rather than a click.
        ProjectCollisionBox.OnDragged += OnDragged;
    }

    private IEnumerator DoIndicateCombo1()
    {
        Service.Get<PopupService>().ShowTutorialInstructionBox("INSTRUCTION_TEXT_0005", true);
        // The first two picks set the flag to false and the last to true, so the cleanup after
        // each pick passes that value to DestroyTutorialArrowLayer.
        m_destroyTutorialBox = false;
        DoSelectAvatarButton(ELEMENT_TYPE.EARTH);

        while(getCurrentActionID == (int)ActionID.IndicateCombo1)
        {
            yield return null;
        }

        m_destroyTutorialBox = false;
        // The second EARTH unit in slot scan order, not the first, is marked for this pick.
        DoSelectAvatarButton(ELEMENT_TYPE.EARTH, 2);

        while(getCurrentActionID == (int)ActionID.IndicateCombo2)
        {
            yield return null;
        }

        m_destroyTutorialBox = true;
        DoSelectAvatarButton(ELEMENT_TYPE.FIRE);

        while (getCurrentActionID == (int)ActionID.IndicateCombo3)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Runs the second and third picks alone: after the second pick it starts DoIndicateCombo3 on
    /// TutorialService and waits until it is done.
    /// </summary>
    private IEnumerator DoIndicateCombo2()
    {
        m_destroyTutorialBox = false;
        DoSelectAvatarButton(ELEMENT_TYPE.EARTH, 2);

        while(getCurrentActionID == (int)ActionID.IndicateCombo2)
        {
            yield return null;
        }

        yield return Service.Get<TutorialService>().StartTask(DoIndicateCombo3()).UntilDone;
    }

    private IEnumerator DoIndicateCombo3()
    {
        m_destroyTutorialBox = true;
        DoSelectAvatarButton(ELEMENT_TYPE.FIRE);

        while (getCurrentActionID == (int)ActionID.IndicateCombo3)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Picks the elementNumber-th unit of elementType in slot order from 4 down to 0, shows an
    /// arrow on its button and hooks onActionFin to the next click.
    /// </summary>
    private void DoSelectAvatarButton(ELEMENT_TYPE elementType, int elementNumber = 1)
    {
        PlayerAvatarPushButtonHandler selectedUnit = null;
        PlayerUnitData playerUnit = null;
        int elementCounter = 0;

        // Post-decrement: the test sees 5 and the body sees 4, down to 0 on the last pass.
        int index = 5;
        while (index-- > 0)                            
        { 
            PlayerAvatarPushButtonHandler avatarButton = m_battleMenuHandler.getPlayerAvatarPushButtonHandler(index);
            if (avatarButton != null && avatarButton.hasUnit)
            {
                // A failed check skips only this slot, with a log line, and the scan goes on.
                if (m_battleManager.Equals(null))
                {
                    UnityEngine.Debug.Log("BattleManager is null !!");
                    continue;
                }

                if(m_battleManager.GetComponent<PVEUnitHandler>() == null)
                {
                    UnityEngine.Debug.Log("PVEUnitHandler is null !!");
                    continue;
                }

                if(m_battleManager.GetComponent<PVEUnitHandler>().getUnitList(UNIT_SIDE.PLAYER) == null)
                {
                    UnityEngine.Debug.Log("PlayerUnitList is null !!");
                    continue;
                }

                foreach (GameObject go in m_battleManager.GetComponent<PVEUnitHandler>().getUnitList(UNIT_SIDE.PLAYER))
                {
                    if (go != null)
                    {
                        playerUnit = go.GetComponent<PlayerUnitData>();

                        if (playerUnit.formationIndex == index && playerUnit.elementType == elementType)
                        {
                            // The count carries over across slots. With EARTH units in slots 4 and
                            // 1 and elementNumber 2, slot 4 makes it 1 and slot 1 makes it 2, so
                            // slot 1 is chosen; later matches pass 2 and never equal it again.
                            ++elementCounter;
                            if (elementCounter == elementNumber)
                            {
                                selectedUnit = avatarButton;
                                break;
                            }
                        }
                    }
                }
            }
        }

        // With no match nothing is shown and onActionFin is not hooked, so no click from here
        // moves the step on.
        if (selectedUnit == null)
        {
            D.Error("[IncarnamBattle1SeqState.cs] no combo found for element type : " + elementType.ToString());
            return;
        }

        // The instruction box's second argument is true only during the first combo step.
        if (getCurrentActionID == (int)ActionID.IndicateCombo1)
            Service.Get<PopupService>().ShowTutorialInstructionBox("INSTRUCTION_TEXT_0007", true);
        else
            Service.Get<PopupService>().ShowTutorialInstructionBox("INSTRUCTION_TEXT_0007", false);

        Service.Get<PopupService>().ShowTutorialArrowLayer(selectedUnit.gameObject);
        ProjectCollisionBox.OnClicked += onActionFin;
    }

    private void OnDragged( object[] param)
    {
        // param[0] must be a Vector2 drag direction; any other type throws on the cast.
        Vector2 dragDirection = (Vector2)param[0];

        // Only a vertical component above 20 counts: a drag of (5, 35) finishes the step, and one
        // of (40, 10) is ignored.
        if( dragDirection.y > 20.0f )
        {
            onActionFin(null);
        }
    }

    private void DoWaitTillBattleSceneFinished()
    {
        // When the reward scene is not there yet, a waiter on TutorialService retries this method
        // when one is found; EndState runs once it exists.
        BattleRewardSceneNewHandler battleReward = GameObject.FindObjectOfType<BattleRewardSceneNewHandler>();
        if (battleReward == null)
        {
            Service.Get<TutorialService>().StartCoroutine(DoWaitTillFindSelectedType<BattleRewardSceneNewHandler>(
                (param) =>
                {
                    DoWaitTillBattleSceneFinished();
                })
            );
        }
        else
        {
            EndState();
        }
    }
}

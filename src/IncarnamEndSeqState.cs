/*
 * Ends an Incarnam checkpoint's coaching by choosing what follows from the checkpoint's id.
 * Incarnam 2 goes straight to its unit-enhance state, and any unmatched id completes the
 * checkpoint. Incarnam 4 and 13 first guide the player through two clicks, the menu button and
 * then the unit button, before switching to the stored lesson state. Each click arrives through
 * ProjectCollisionBox.OnClicked, and the current action id tells onActionFin which step was just
 * done.
 */
using EvbeDor;
using UnityEngine;

/// <summary>
/// The end of an Incarnam quest's coaching: the checkpoint's lesson follows (levelling for Incarnam 2; promotion for
/// Incarnam 4 and equipment for Incarnam 1-3, on the unit screen it first points the way to), or the checkpoint
/// completes (Incarnam 1).
/// </summary>
public class IncarnamEndSeqState : TutorialSeqState
{
    /// <summary>
    /// The two clicks of the guidance, in order; setAction stores which one is current.
    /// </summary>
    private enum ActionID { IndicateMenuButton, IndicateUnitButton }

    /// <summary>
    /// The sequence state entered after the unit button is clicked; it is set only for Incarnam 4
    /// and 13.
    /// </summary>
    private int m_lessonID;

    public IncarnamEndSeqState(TutorialCPstate tutorialState, int id, InstFSMManager FSM) : base(tutorialState, id, FSM)
    {
    }

    public override void onEnterState()
    {
        base.onEnterState();
        switch ((TutorialCPStateID)m_tutorialState.GetId())
        {
            case TutorialCPStateID.Incarnam2Checkpoint:
                m_FSM.ChangeState((int)Incarnam2CPState.SeqStateID.UnitEnhance);
                break;
            case TutorialCPStateID.Incarnam4Checkpoint:
                m_lessonID = (int)Incarnam4CPState.SeqStateID.UnitPromotion;
                DoIndicateMenuButton();
                break;
            case TutorialCPStateID.Incarnam13Checkpoint:
                m_lessonID = (int)Incarnam13CPState.SeqStateID.UnitEquip;
                DoIndicateMenuButton();
                break;
            default:
                m_tutorialState.compCheckPoint();
                break;
        }
    }

    public override void onExitState()
    {
        // Unsubscribes here in case the state is left while an arrow is still waiting for its
        // click.
        ProjectCollisionBox.OnClicked -= onActionFin;
    }

    private void DoIndicateMenuButton()
    {
        UISideMenu uiMenu = Object.FindObjectOfType<UISideMenu>();
        if (uiMenu == null)
        {
            // The side menu may not exist yet, so a coroutine waits for one and then calls this
            // method again.
            Service.Get<TutorialService>().StartCoroutine(DoWaitTillFindSelectedType<UISideMenu>(action => DoIndicateMenuButton()));
            return;
        }
        Service.Get<PopupService>().ShowTutorialInstructionBox("INDICATE_TRIGGER_MENU_INSTRUCTION_TEXT", true);
        Service.Get<PopupService>().ShowTutorialArrowLayer(uiMenu.GetMenuButton, ArrowDirection.OPPOSITE);
        ProjectCollisionBox.OnClicked += onActionFin;
        setAction((int)ActionID.IndicateMenuButton);
    }

    protected override void onActionFin(object[] param)
    {
        // Unsubscribes first so that each click moves exactly one step; the next step subscribes
        // again.
        ProjectCollisionBox.OnClicked -= onActionFin;
        Service.Get<PopupService>().DestroyTutorialArrowLayer(true);
        if (getCurrentActionID == (int)ActionID.IndicateMenuButton)
        {
            Object.FindObjectOfType<UISideMenu>().GetUIMenuDropHandler.OnMenuClicked();
            Service.Get<PopupService>().ShowTutorialInstructionBox("INDICATE_UNIT_INSTRUCTION_TEXT", true);
            Service.Get<PopupService>().ShowTutorialArrowLayer(Object.FindObjectOfType<UISideMenu>().GetUnitButton, ArrowDirection.OPPOSITE);
            ProjectCollisionBox.OnClicked += onActionFin;
            setAction((int)ActionID.IndicateUnitButton);
        }
        else
        {
            m_FSM.ChangeState(m_lessonID);
        }
    }
}

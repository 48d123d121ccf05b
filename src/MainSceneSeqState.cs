using EvbeDor;
using UnityEngine;

/// <summary>
/// On the main screen, points at what the checkpoint goes through next: the first Incarnam quest for the first
/// battle, the gacha for the gacha checkpoints. The tap moves the sequence on.
/// </summary>
public class MainSceneSeqState : TutorialSeqState
{
    public MainSceneSeqState(TutorialCPstate tutorialState, int id, InstFSMManager FSM) : base(tutorialState, id, FSM)
    {
    }

    public override void onEnterState()
    {
        base.onEnterState();
        DoIndicateTarget();
    }

    public override void onExitState()
    {
        ProjectCollisionBox.OnClicked -= onActionFin;
        Service.Get<TutorialService>().StopAllCoroutines();
    }

    private void DoIndicateTarget()
    {
        MainScreenSceneHandler mainScreen = Object.FindObjectOfType<MainScreenSceneHandler>();
        if (mainScreen == null)
        {
            Service.Get<TutorialService>().StartCoroutine(DoWaitTillFindSelectedType<MainScreenSceneHandler>(action => DoIndicateTarget()));
            return;
        }
        bool toBattle = m_tutorialState.GetId() == (int)TutorialCPStateID.Incarnam1BattleCheckpoint;
        GameObject target = toBattle ? Object.FindObjectOfType<UIMapHandler>().GetFirstIncarnamNode : mainScreen.GetGachaButton;
        Service.Get<PopupService>().ShowTutorialInstructionBox(toBattle ? "INDICATE_FIRST_QUEST_TEXT" : "INDICATE_GACHA_TEXT", true);
        Service.Get<PopupService>().ShowTutorialArrowLayer(target);
        ProjectCollisionBox.OnClicked += onActionFin;
    }

    protected override void onActionFin(object[] param)
    {
        ProjectCollisionBox.OnClicked -= onActionFin;
        Service.Get<PopupService>().DestroyTutorialArrowLayer(true);
        m_FSM.ChangeState(1);
    }
}

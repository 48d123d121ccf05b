/*
 * Waits until the quest's confirm layer exists, then shows the start-battle instruction and an
 * arrow on its start button, and listens for a click. The click removes the arrow and moves the
 * machine to the BattleScene state. The click listener is added only after the layer is found, and
 * it is removed both on the click and on exit.
 */
using EvbeDor;
using UnityEngine;

/// <summary>Points at the start button of the quest's confirm layer; the tap enters the battle and its coaching.</summary>
public class BattleConfirmSeqState : TutorialSeqState
{
    public BattleConfirmSeqState(TutorialCPstate tutorialState, int id, InstFSMManager FSM) : base(tutorialState, id, FSM)
    {
    }

    public override void onEnterState()
    {
        base.onEnterState();
        DoIndicateStartButton();
    }

    public override void onExitState()
    {
        ProjectCollisionBox.OnClicked -= onActionFin;
        Service.Get<TutorialService>().StopAllCoroutines();
    }

    private void DoIndicateStartButton()
    {
        DungeonConfirmLayerHandler confirm = Object.FindObjectOfType<DungeonConfirmLayerHandler>();
        if (confirm == null)
        {
            // While the layer is not loaded, a tutorial-service coroutine waits for it and then
            // calls this method again. onExitState stops every coroutine of that service, so
            // leaving the state early also ends the wait.
            Service.Get<TutorialService>().StartCoroutine(DoWaitTillFindSelectedType<DungeonConfirmLayerHandler>(action => DoIndicateStartButton()));
            return;
        }
        Service.Get<PopupService>().ShowTutorialInstructionBox("INDICATE_START_BATTLE_TEXT", true);
        Service.Get<PopupService>().ShowTutorialArrowLayer(confirm.GetStartButton);
        ProjectCollisionBox.OnClicked += onActionFin;
    }

    protected override void onActionFin(object[] param)
    {
        ProjectCollisionBox.OnClicked -= onActionFin;
        Service.Get<PopupService>().DestroyTutorialArrowLayer(true);
        m_FSM.ChangeState((int)Incarnam1BattleCPState.SeqStateID.BattleScene);
    }
}

using System.Linq;

/// <summary>The player picks the class of their character, who joins them; then the tutorial completes.</summary>
public class ClassSelectCPState : TutorialCPstate
{
    public ClassSelectCPState(int id, InstFSMManager FSM) : base(id, FSM)
    {
    }

    public override void onEnterState()
    {
        base.onEnterState();
        EvbeDor.Service.Get<PopupService>().ShowClassSelectPopup(OnClassSelected);
    }

    private void OnClassSelected(object[] param)
    {
        GamePlayer player = GameUtility.GetGamePlayer();
        uint unitId = (uint)param[0];
        if (!player.GetAllUnits().Values.Any(u => u.unit_id == unitId))
        {
            player.AddUnit(unitId, true, true, true);
        }
        compCheckPoint();
    }

    public override void EndState()
    {
        m_FSM.ChangeState((int)TutorialCPStateID.CompleteTutorial);
    }

    /// <summary>No sequence of its own.</summary>
    protected override void defineSequence()
    {
        m_tutorialSeqFSM = new InstFSMManager();
    }
}

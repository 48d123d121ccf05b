/// <summary>
/// The end of an Incarnam quest's coaching: the checkpoint's lesson follows (levelling for Incarnam 2, promotion for
/// Incarnam 4, equipment for Incarnam 1-3), or the checkpoint completes (Incarnam 1).
/// </summary>
public class IncarnamEndSeqState : TutorialSeqState
{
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
                m_FSM.ChangeState((int)Incarnam4CPState.SeqStateID.UnitPromotion);
                break;
            case TutorialCPStateID.Incarnam13Checkpoint:
                m_FSM.ChangeState((int)Incarnam13CPState.SeqStateID.UnitEquip);
                break;
            default:
                m_tutorialState.compCheckPoint();
                break;
        }
    }
}

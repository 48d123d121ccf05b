/// <summary>The player is in the game with the tutorial done; only the features' checkpoints follow from here.</summary>
public class InGGameCPState : TutorialCPstate
{
    public InGGameCPState(int id, InstFSMManager FSM) : base(id, FSM)
    {
    }

    /// <summary>No sequence of its own.</summary>
    protected override void defineSequence()
    {
        m_tutorialSeqFSM = new InstFSMManager();
    }
}

using System.Collections.Generic;

/// <summary>A state of an InstFSMManager, known there by its id.</summary>
public class InstFiniteState
{
    protected InstFSMManager m_FSM;
    private readonly int m_id;

    public InstFiniteState(int id, InstFSMManager FSM)
    {
        m_id = id;
        m_FSM = FSM;
    }

    public int GetId()
    {
        return m_id;
    }

    public virtual void onEnterState() { }

    public virtual void onExitState() { }

    public virtual void EndState() { }
}

/// <summary>
/// A state machine whose states are registered by id. Changing state exits the current one, records it as the
/// previous one, makes the new one current and then enters it; an unknown id changes nothing.
/// </summary>
public class InstFSMManager
{
    private readonly Dictionary<int, InstFiniteState> m_states = new Dictionary<int, InstFiniteState>();
    private InstFiniteState m_current;
    private int m_previousId = -1;

    public void AddState(InstFiniteState state)
    {
        m_states[state.GetId()] = state;
    }

    public void ChangeState(int stateId)
    {
        InstFiniteState next;
        if (!m_states.TryGetValue(stateId, out next))
        {
            D.Warn("[InstFSMManager] no state " + stateId + " is registered");
            return;
        }
        InstFiniteState previous = m_current;
        if (previous != null)
        {
            previous.onExitState();
        }
        m_previousId = previous != null ? previous.GetId() : -1;
        m_current = next;
        next.onEnterState();
    }

    public InstFiniteState GetCurrentState()
    {
        return m_current;
    }

    public int GetCurrentStateId()
    {
        return m_current != null ? m_current.GetId() : -1;
    }

    public int GetPreviousStateId()
    {
        return m_previousId;
    }
}

/*
 * Base class for tutorial sequence states. It records action IDs as a current and previous pair
 * and reports its ID as a completed sub-checkpoint on entry. It also offers coroutine helpers that
 * wait a frame, a delay or for a UI object to exist before invoking a callback. Subclasses
 * override onActionFin and EndState; the two static events are shared by every state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TutorialSeqState : InstFiniteState
{
    public static GalnovoAction onAssignAction;
    public static GalnovoAction onAssignUIHandler;

    protected TutorialCPstate m_tutorialState;
    protected int m_currentID;
    protected int m_prevID;    
    protected EvbeDor.Task m_currentTask;
    protected Dictionary<int, EvbeDor.Task> m_actionTaskDict;

    public TutorialSeqState(TutorialCPstate tutorialCPState, int id, InstFSMManager FSM)
        : base(id, FSM)
    {
        // -1 marks that no action has been set yet.
        m_currentID = -1;
        m_prevID = -1;
        m_tutorialState = tutorialCPState;
        m_actionTaskDict = new Dictionary<int, EvbeDor.Task>();
        m_currentTask = null;
    }

    public int getCurrentActionID { get { return m_currentID; } }

    public int getPrevActionID { get { return m_prevID; } }

    public override void onEnterState()
    {
        GameUtility.GetGamePlayer().TutorialSubCheckpointCompleted(this.GetId());
    }

    protected IEnumerator DoWaitTillFindSelectedType<T>(GalnovoAction action = null) where T : UnityEngine.Object
    {
        // Polls once per frame and never ends while no object of type T exists.
        while (GameObject.FindObjectOfType<T>() == null)
        {
            yield return null;
        }

        UnityExtensions.DelegateExtensions.InvokeEvent(action);
    }

    protected IEnumerator doWaitOneFrame(GalnovoAction action = null)
    {
        yield return new WaitForEndOfFrame();

        UnityExtensions.DelegateExtensions.InvokeEvent(action);
    }

    protected IEnumerator doWaitforSecond(float duration = 0.1f, GalnovoAction action = null)
    {
        yield return new WaitForSeconds(duration);
        UnityExtensions.DelegateExtensions.InvokeEvent(action);
    }

    protected virtual IEnumerator doActionCoroutine()
    {
        yield return null;
    }

    protected virtual void onActionFin(object[] param)
    {
       
    }

    public virtual void assignMainUIHandler(object[] mainUiHandlers) { }

    public virtual EvbeDor.Task getTutorialTask()
    {
        return null;
    }

    public virtual EvbeDor.Task getBattleActionTask()
    {
        return null;
    }

    public void setAction(int actionID)
    {
        // Shifts the current ID into the previous one: setAction(3) then setAction(5) leaves
        // previous 3 and current 5.
        m_prevID = m_currentID;
        m_currentID = actionID;
    }

    public void completeSeq()
    {
        // Calls the virtual EndState, so a subclass's own ending runs.
        EndState();
    }
}

using System.Collections;
using System.Collections.Generic;
using EvbeDor;
using UnityEngine;

/// <summary>
/// A queue of tasks run one after another. Tasks may be added while it runs, also by the running task;
/// once drained it is empty again and can be started anew. Null tasks are ignored.
/// </summary>
public class LinkListTask : Task
{
    private readonly LinkedList<Task> m_pending = new LinkedList<Task>();
    private Task m_current;

    public LinkListTask(MonoBehaviour monoClass)
    {
        m_monoClass = monoClass;
    }

    /// <summary>The task running now, if any.</summary>
    public Task currentTask
    {
        get { return m_current; }
    }

    public bool isEmpty
    {
        get { return m_pending.Count == 0 && m_current == null; }
    }

    public void addTask(IEnumerator routine)
    {
        if (routine != null)
        {
            addTask(new Task(m_monoClass, routine, false));
        }
    }

    public void addTask(Task task)
    {
        if (task != null)
        {
            m_pending.AddLast(task);
        }
    }

    /// <summary>Queues the task before every pending one: it runs right after the running task.</summary>
    public void addTaskToHead(Task task)
    {
        if (task != null)
        {
            m_pending.AddFirst(task);
        }
    }

    protected override IEnumerator Run()
    {
        while (m_pending.Count > 0)
        {
            m_current = m_pending.First.Value;
            m_pending.RemoveFirst();
            yield return m_current.UntilDone;
            m_current = null;
        }
    }

    public override void Pause()
    {
        base.Pause();
        m_current?.Pause();
    }

    public override void UnPause()
    {
        base.UnPause();
        m_current?.UnPause();
    }

    public override void setSpeed(float speed)
    {
        base.setSpeed(speed);
        m_current?.setSpeed(speed);
    }
}

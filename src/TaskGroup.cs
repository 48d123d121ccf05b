using System.Collections;
using System.Collections.Generic;
using EvbeDor;
using UnityEngine;

/// <summary>A group of tasks, built before it starts; null tasks are ignored and an empty group ends at once.</summary>
public abstract class TaskGroup : Task
{
    protected readonly List<Task> m_tasks = new List<Task>();

    protected TaskGroup(MonoBehaviour monoClass)
    {
        m_monoClass = monoClass;
    }

    public int taskCnt
    {
        get { return m_tasks.Count; }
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
            m_tasks.Add(task);
        }
    }

    public override void Pause()
    {
        base.Pause();
        m_tasks.ForEach(t => t.Pause());
    }

    public override void UnPause()
    {
        base.UnPause();
        m_tasks.ForEach(t => t.UnPause());
    }

    public override void setSpeed(float speed)
    {
        base.setSpeed(speed);
        m_tasks.ForEach(t => t.setSpeed(speed));
    }
}

/// <summary>Starts all its tasks together and ends when all have ended.</summary>
public class ParallelTasks : TaskGroup
{
    public ParallelTasks(MonoBehaviour monoClass) : base(monoClass) { }

    protected override IEnumerator Run()
    {
        foreach (Task task in m_tasks)
        {
            task.Start();
        }
        foreach (Task task in m_tasks)
        {
            yield return task.UntilDone;
        }
    }
}

/// <summary>Runs its tasks one after another.</summary>
public class SeriesTasks : TaskGroup
{
    public SeriesTasks(MonoBehaviour monoClass) : base(monoClass) { }

    protected override IEnumerator Run()
    {
        foreach (Task task in m_tasks)
        {
            yield return task.UntilDone;
        }
    }
}

/*
 * Runs a fixed sequence of ITask objects one after another, forwarding each scheduler phase to the
 * task at position iterator. Subclasses call Iterate when the current task finishes. That raises
 * iterationBlocker, which stops forwarding until the next SyncedWorkPost clears it.
 * CheckCompletion calls Complete once iterator reaches TaskCount.
 */
using System;
using Unity.Jobs;
using UnityEngine;

public class TaskChain :BaseTask
{
    private ITask[] tasks;
    protected int iterator = 0;
    protected bool iterationBlocker = false;
    protected bool markedComplete = false;


    public TaskChain(string baseName, float priority = 0f, GameObject GO = null,
    Action<BaseTask> _CompletionSuccess = null, Action<BaseTask> _CompletionFailure = null, params ITask[] input) 
    : base( baseName, priority, GO, _CompletionSuccess, _CompletionFailure)
    {

        // A null array leaves Tasks null and TaskCount 0; calling with no tasks at all passes an
        // empty array instead.
        if (input == null) return;

        else
        {
            Tasks = input;
        }
    }

    /// <summary>
    /// The setter keeps TaskCount equal to the array length, or 0 for null.
    /// </summary>
    protected ITask[] Tasks 
    {
        get { return tasks; }
        set
        {
            tasks = value;
            if (tasks != null)
            {
                TaskCount = tasks.Length;
            }
            else TaskCount = 0;
        }
    }
    public int TaskCount { get; protected set; }
    public int Progress => iterator;


    /// <summary>
    /// Sets the blocker so that no phase drives the next task until SyncedWorkPost has run and
    /// reset it.
    /// </summary>
    protected void Iterate()
    {
        iterator += 1;
        iterationBlocker = true;
        return;
    }
    public override void Activate(GameObject GO, Action<BaseTask> _CompSuccess = null, Action<BaseTask> _CompFail = null)
    {
        base.Activate(GO, _CompSuccess, _CompFail);
    }
    protected override void CleanUp()
    {
        base.CleanUp();

        Tasks = null;
    }
    protected override void Complete()
    {
        base.Complete();
        markedComplete = true;
        IsComplete = true;
        iterationBlocker = true;
    }
    /// <summary>
    /// Indexes Tasks[iterator], so iterator must be below TaskCount.
    /// </summary>
    protected bool IsCurrentActive()
    {
        return !Tasks[iterator].IsComplete;
    }
    /// <summary>
    /// A disposed chain reports complete without calling Complete; otherwise Complete runs only
    /// once, guarded by markedComplete. With two tasks, the second Iterate makes iterator 2 and the
    /// chain completes.
    /// </summary>
    protected bool CheckCompletion()
    {
        if (disposed) return true;

        bool complete = iterator == TaskCount;
        if (complete && !markedComplete)
        {
            Complete();
        }
        return complete;
    }

    public override void Cancel()
    {
        base.Cancel();
        markedComplete = true;
        IsComplete = true;
        iterationBlocker = true;
        return;
    }

    public override void FirstCycle()
    {
        if (iterationBlocker || iterator >= TaskCount)
        {
            CheckCompletion();
            return;
        }

        else 
        {
            Tasks[iterator].FirstCycle();
        }
    }
    public override void SecondCycle()
    {
        if (iterationBlocker ||  iterator >= TaskCount)
        {
            CheckCompletion();
            return;
        }
        else
        {
            Tasks[iterator].SecondCycle();
        }
    }
    /// <summary>
    /// This is the only phase that clears the blocker, and when it forwards it checks completion
    /// straight afterwards.
    /// </summary>
    public override void SyncedWorkPost()
    {
        if (iterationBlocker || iterator >= TaskCount)
        {
            iterationBlocker = false;
            CheckCompletion();
            return;
        }
        else
        {
            Tasks[iterator].SyncedWorkPost();
            CheckCompletion();
            return;
        }
    }
    public override void SyncedWorkPre()
    {
        if (iterationBlocker || iterator >= TaskCount)
        {
            CheckCompletion();
            return;
        }

        else
        {
            Tasks[iterator].SyncedWorkPre();
            return;
        }
    }
    public override void Dispose()
    {
        if (disposed) return;
        foreach (var task in Tasks)
        {
            if (task is IDisposable disp)
                disp.Dispose();
        }

        disposed = true;
        return;

    }
}

using System;
using UnityEngine;

/// <summary>
/// Base class for tasks. Task should use an interface of a wrapper that inheritently depends on its containing task group 
/// to handle control flow. It is not required for a Task to use an interface wrapper, but casting to specialized breaks the abstraction.
/// </summary>
public abstract class BaseTask : ITask, ITaskCallback, IDisposable
{
    protected static int counter;
    protected readonly float priority;

    public string ID { get; protected set; }
    public string Name { get; protected set; }
    public bool IsComplete { get; protected set; }
    public Action<BaseTask> CompletionSuccess { get; set; }
    public Action<BaseTask> CompletionFailure { get; set; }
    public GameObject AttachedGO { get; protected set; }

    protected bool disposed = false;

    public BaseTask(string baseName, float _priority = 0.0f, GameObject GO = null, Action<BaseTask> _CompSuccess = null, Action<BaseTask> _CompFail = null)
    {
        //Arbitrary definition of priority here; may be more sensible solution
        priority = _priority;
        // counter is static and shared by every BaseTask subclass, so IDs are unique across all of
        // them, e.g. "Explore Chain0", then "Explore Chain1". Equals and GetHashCode depend only
        // on this ID.
        ID = baseName + counter++;
        Name = baseName;
        CompletionSuccess = _CompSuccess;
        CompletionFailure = _CompFail;

        AttachedGO = GO;
    }

    public float Priority { get { return priority; } }

    public virtual void Activate(GameObject GO, Action<BaseTask> _CompSuccess = null, Action<BaseTask> _CompFail = null)
    {
        AttachedGO = GO;
        CompletionSuccess = _CompSuccess;
        CompletionFailure = _CompFail;
    }

    public virtual void Cancel()
    {
        // The failure callback runs before CleanUp clears it. Swapping these two lines would mean
        // it never fires.
        CompletionFailure?.Invoke(this);
        CleanUp();
    }

    protected virtual void Complete()
    {
        CompletionSuccess?.Invoke(this);
        CleanUp();
    }

    protected virtual void CleanUp()
    {
        // Cleared so that a later Cancel or Complete on this task invokes nothing.
        CompletionFailure = null;
        CompletionSuccess = null;

        Dispose();
    }

    public abstract void Dispose();

    public bool Equals(ITask other)
    {
        return (ID == other.ID);
    }

    public override int GetHashCode()
    {
        return ID.GetHashCode();
    }

    public abstract void FirstCycle();

    public abstract void SecondCycle();

    public abstract void SyncedWorkPost();

    public abstract void SyncedWorkPre();
}

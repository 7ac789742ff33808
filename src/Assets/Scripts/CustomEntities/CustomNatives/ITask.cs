/*
 * Declares task contracts: ITask carries priority, id, name, completion and an attached object,
 * plus four cycle hooks; ITaskCallback exposes success and failure actions; ITaskComponent
 * assigns, cancels and tracks a current BaseTask and its JobHandle; ITaskStruct offers cancel,
 * complete and clean-up.
 */
using System;
using UnityEngine;
using Unity.Collections;
using Unity.Jobs;

public interface ITask : IEquatable<ITask>
{
    float Priority { get; }
    string ID { get; }
    string Name { get; }
    bool IsComplete { get; }
    GameObject AttachedGO { get; }
    void FirstCycle();
    void SecondCycle();
    void SyncedWorkPost();
    void SyncedWorkPre();
}

public interface ITaskCallback
{
    Action<BaseTask> CompletionSuccess { get; }
    Action<BaseTask> CompletionFailure { get; }
}

public interface ITaskComponent
{
    JobHandle CurrentHandle { get; }
    bool IsActive { get; }
    BaseTask CurrentTask { get; }
    void Destroy();
    void Disable();
    void AssignTask(BaseTask task);
    void CancelCurrentTask();
}

public interface ITaskStruct
{
    void Cancel();
    void Complete();
    void CleanUp();
}

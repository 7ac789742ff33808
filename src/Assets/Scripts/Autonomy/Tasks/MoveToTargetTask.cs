/*
 * Moves an agent along its current path by scheduling PathMovement's two job cycles, and reports
 * back to its wrapper once movement stops. Both cycles chain onto static handles shared by every
 * instance, so each agent's path jobs run after those already scheduled in either cycle.
 * SyncedWorkPost finishes the second-cycle jobs and then checks IsMoving; Complete or Cancel tells
 * the wrapper through MoveComplete or MoveCancel and then clears the task's references.
 */
using JobMovement;
using System;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;

/// <summary>
/// Task that has a pathmovement component. Once the pathmovement has stopped, this task is complete
/// </summary>
public struct MoveToTargetTask : ITask, ITaskStruct
{
    /// <summary>
    /// Shared by all instances: each new path job depends on both handles, and the matching handle
    /// grows to include it, so jobs from different agents are serialized rather than run in
    /// parallel on the same data.
    /// </summary>
    public static JobHandle firstHandle = new JobHandle();
    public static JobHandle secondHandle = new JobHandle();
    
    private PathMovement pathComponent;
    public JobHandle currentHandle;
    private const string NAME_BASE = "Move To Target";

    IMoveToTargetWrapper parentTask;

    private static int counter;

    public MoveToTargetTask(IMoveToTargetWrapper t, GameObject GO)
    {
        AttachedGO = GO;
        ID = NAME_BASE + counter++;
        Name = NAME_BASE;

        IsComplete = false;
        currentHandle = new JobHandle();

        pathComponent = GO.GetComponent<PathMovement>();

        if (pathComponent == null)
        {
            throw new ArgumentException("Game object does not have Pathmovement component");
        }

        // Set here so the first SyncedWorkPost does not see a stopped component and complete
        // before any movement job has run.
        pathComponent.IsMoving = true;

        parentTask = t;
    }

    public float Priority
    {
        get
        {
            return 0;
        }
    }

    public string ID { get; private set; }
    public string Name { get; private set; }
    public bool IsComplete { get; private set; }
    public GameObject AttachedGO { get; private set; }

    public void FirstCycle()
    {
        JobHandle fromPath = JobHandle.CombineDependencies(firstHandle, secondHandle);
        JobHandle pathHandle = pathComponent.FirstJobCycle(fromPath);
        firstHandle = JobHandle.CombineDependencies(firstHandle, pathHandle);
    }

    public void SecondCycle()
    {
        JobHandle fromPath = JobHandle.CombineDependencies(firstHandle, secondHandle);
        JobHandle pathHandle = pathComponent.SecondJobCycle(fromPath);
        secondHandle = JobHandle.CombineDependencies(secondHandle, pathHandle);
    }

    public void SyncedWorkPost()
    {
        // The second-cycle jobs must finish before IsMoving is read on the main thread.
        secondHandle.Complete();

        if (!pathComponent.IsMoving)
        {
            Complete();
        }
    }

    public void Cancel()
    {
        parentTask.MoveCancel(this);
        CleanUp();
    }

    public void Complete()
    {
        parentTask.MoveComplete(this);
        CleanUp();
    }

    /// <summary>
    /// After this pathComponent and parentTask are null, so the task must not be cycled or
    /// cancelled again.
    /// </summary>
    public void CleanUp()
    {
        pathComponent.ClearLR();
        IsComplete = true;
        AttachedGO = null;
        pathComponent = null;
        parentTask = null;
    }

    public bool Equals(ITask other)
    {
        return (ID == other.ID);
    }

    public void SyncedWorkPre()
    {
        
    }
}

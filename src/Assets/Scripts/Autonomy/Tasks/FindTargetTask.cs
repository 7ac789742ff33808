using FlexibleNativeTypes;
using JobMovement;
using SpatialPartitioning;
using System;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;

/// <summary>
/// Struct version of a task that returns the closest node with an equal or smaller hueristic from the starting position. 
/// 
/// In this task, result will always have 1 available spot that isn't being used, this is due to the structure of the 
/// octree pathfinding algorithm. However, if other methods are used where find target can get more than 1 point,
/// be sure to check how many are left after the job is completed.
/// </summary>
public struct FindTargetTask : ITask, ITaskStruct
{
    private static int counter;
    private PathMovement pathComponent;

    public OctreeUtility.ToFind Output
    {
        get
        {
            // Reads only slot 0, so the job must have written at least one element before this is
            // read.
            return resultArr[0];
        }
    }
    public NativeList<OctreeUtility.ToFind> resultArr;

    JobHandle findHandle;

    private const string NAME_BASE = "Find Target";
    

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

    IFindPathWrapper parentTask;
    
    public FindTargetTask(IFindPathWrapper t, NativeList<OctreeUtility.ToFind> _resArr, GameObject GO)
    {
        ID = NAME_BASE + counter++;
        Name = NAME_BASE;
        AttachedGO = GO;
        pathComponent = GO.GetComponent<PathMovement>();
        
        if (pathComponent == null) throw new ArgumentException("Game object does not have Pathmovement component");

        resultArr = _resArr;

        parentTask = t;

        findHandle = new JobHandle();
        IsComplete = false;
    }

    public void Cancel()
    { 
        // The job is finished before the parent and CleanUp touch resultArr, so it is not still
        // writing to it.
        findHandle.Complete();

        parentTask.FindCancel(this);
        CleanUp();
    }

    public void Complete()
    {
        parentTask.FindComplete(this);
        CleanUp();
    }

    public void CleanUp()
    {
        IsComplete = true;
        pathComponent = null;
        AttachedGO = null;
        parentTask = null;
    }

    public void SyncedWorkPost()
    { 
        // Completed before the IsComplete check, so a scheduled job is never left running.
        findHandle.Complete();

        if (IsComplete) return;
        
        // A negative index means no target was found, and the task cancels.
        if (resultArr[0].index >= 0)
        {
            Complete();
        }

        else Cancel();
    }

    public void SyncedWorkPre()
    {
        if (IsComplete) return;

        FindNextJob t = new FindNextJob()
        {
            pos = pathComponent.pos,
            result = resultArr
        };

        // Each job depends on the previous handle, so two jobs never write resultArr at once.
        findHandle = t.Schedule(findHandle);
    }

    public bool Equals(ITask other)
    {
        return (other.ID == ID);
    }

    public void FirstCycle()
    {
        
    }

    public void SecondCycle()
    {
        
    }
}

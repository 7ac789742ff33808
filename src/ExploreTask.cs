using System;
using System.Collections.Generic;
using FlexibleNativeTypes;
using JobMovement;
using SpatialPartitioning;
using Unity.Collections;
using UnityEngine;

/// <summary>
/// Explores the map using a nearest neighbor approach, very simple but useless without its required infrastructure
///
/// This is a wrapper for all the tasks in this task chain and its primary goal is to handle task instantiation and
/// passing data between tasks.
/// </summary>
public class ExploreTask : TaskChain, IFindPathWrapper, ICreatePathWrapper, IMoveToTargetWrapper
{
    private Queue<NativeList<OctreeUtility.ToFind>> inactiveArrays;
    private OctreeUtility.ToFind target;
    private const string NAME_BASE = "Explore Chain";

    private FindTargetTask ftt;
    private CreatePathTask cpt;
    private MoveToTargetTask mtt;

    public ExploreTask(float priority, GameObject GO = null, Action<BaseTask> _CompletionSuccess = null, Action<BaseTask> _CompletionFailure = null) 
        : base(NAME_BASE, priority, GO, _CompletionSuccess, _CompletionFailure) 
    {
        inactiveArrays = new Queue<NativeList<OctreeUtility.ToFind>>();
    }

    // the steps act on the agent the chain is activated on
    public override void Activate(GameObject GO, Action<BaseTask> _CompSuccess = null, Action<BaseTask> _CompFail = null)
    {
        base.Activate(GO, _CompSuccess, _CompFail);

        // Each Activate builds fresh step structs; the result list is reused from the pool when
        // one is available.
        ftt = new FindTargetTask(this, GetArrFromPool(), GO);
        cpt = new CreatePathTask(this, GO);
        mtt = new MoveToTargetTask(this, GO);

        // The array stores copies of these structs. Field changes on one copy are not seen by the
        // other; only referenced objects such as the pathTrigger array are shared.
        Tasks = new ITask[] {ftt, cpt, mtt};
    }

    public void FindComplete(FindTargetTask t)
    {
        target = t.Output;
        // The chain advances to the path step before the search is started.
        Iterate();
        cpt.StartPathFinding(ref target);
        // The list goes back to the pool for the next Activate, with its old contents still in it.
        if (inactiveArrays != null) inactiveArrays.Enqueue(t.resultArr);
    }

    public void FindCancel(FindTargetTask t)
    {
        if (inactiveArrays != null) inactiveArrays.Enqueue(t.resultArr);
        target = default(OctreeUtility.ToFind);
        Cancel();
    }

    public void CreateComplete(NativeList<Vector3> path)
    {
        Iterate();
    }

    public void CreateCancel(CreatePathTask t)
    {
        Cancel();
    }

    public void MoveComplete(MoveToTargetTask t)
    {
        Iterate();
    }

    public void MoveCancel(MoveToTargetTask t)
    {
        Cancel();
    }

    private NativeList<OctreeUtility.ToFind> GetArrFromPool()
    {
        // Capacity 1, because FindTargetTask reads only slot 0.
        return inactiveArrays.Count > 0 ? inactiveArrays.Dequeue() : new NativeList<OctreeUtility.ToFind>(1, Allocator.Persistent);
    }

    protected override void CleanUp()
    {
        base.CleanUp();
    }

    public override void Dispose()
    {
        if (disposed) return;

        // Pooled lists are released before base.Dispose.
        while (inactiveArrays.Count > 0)
            inactiveArrays.Dequeue().Dispose();
        base.Dispose();
    }
}

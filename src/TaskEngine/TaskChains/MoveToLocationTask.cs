/*
 * Chains a path-creation task and a move-to-target task for one agent, with this chain as the
 * callback target of both. Pathfinding starts in the constructor. Each completion callback
 * advances the chain through Iterate, and either cancel callback cancels the whole chain.
 */
using System;
using Unity.Jobs;
using UnityEngine;


public class MoveToLocationTask : TaskChain, ICreatePathWrapper, IMoveToTargetWrapper
{
    const string NAME_BASE = "Move to Location Chain";

    CreatePathTask cpt;
    MoveToTargetTask mtt;

    public MoveToLocationTask(float priority, Vector3 target, GameObject GO = null,
    Action<BaseTask> _CompletionSuccess = null, Action<BaseTask> _CompletionFailure = null)
    : base(NAME_BASE, priority, GO, _CompletionSuccess, _CompletionFailure)
    {
        Debug.Log($"Moving to target {target}");
        cpt = new CreatePathTask(this, GO);
        mtt = new MoveToTargetTask(this, GO);

        // The order matters: the path is created before the move runs.
        Tasks = new ITask[]
        {
            cpt,
            mtt
        };

        cpt.StartPathFinding(ref target);
    }

    public void CreateComplete(FlexibleNativeTypes.NativeList<Vector3> t)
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

    protected override void CleanUp()
    {
        base.CleanUp();
    }
}

using FlexibleNativeTypes;
using JobMovement;
using SpatialPartitioning;
using System;
using System.Collections.Generic;
using Unity.Collections;
using UnityEngine;

/// <summary>
/// Task that runs the jump point search pathfinding algorithm. Large part of work for this task is done on a separate thread,
/// so path components should return properly. 
/// </summary>
public struct CreatePathTask : ITask, ITaskStruct
{
    private PathMovement pathComponent;
    private JPSComponent jpsComponent;

    private static int counter;

    public string ID { get; private set; }
    public string Name { get; private set; }
    public bool IsComplete { get; private set; }
    public GameObject AttachedGO { get; private set; }

    private const string NAME_BASE = "Create Path";

    private Vector3 pos
    {
        get
        {
            return pathComponent.pos;
        }
    }

    public float Priority
    {
        get
        {
            return 0;
        }
    }

    ICreatePathWrapper parentTask;
    // the one handler subscribed to the path search, held where every copy of this struct (the one the handler
    // runs on too) finds it, so that any of them removes it
    private Action<List<Vector3>>[] pathTrigger;

    public CreatePathTask(ICreatePathWrapper t, GameObject GO)
    {
        ID = NAME_BASE + counter++;
        Name = NAME_BASE;
        AttachedGO = GO;
        IsComplete = false;

        pathComponent = GO.GetComponent<PathMovement>();
        jpsComponent = GO.GetComponent<JPSComponent>();

        if (pathComponent == null || jpsComponent == null)
        {
            throw new ArgumentException("Game object does not have necessary components");
        }

        parentTask = t;
        pathTrigger = new Action<List<Vector3>>[1];
        // The delegate is made once and stored. A fresh conversion of PathTrigger would box a new
        // copy of the struct, and -= in Dispose would not match it.
        pathTrigger[0] = PathTrigger;
    }

    /// <summary>
    /// This function is called when you intend to use the FindTargetTask via a wrapper
    /// </summary>
    public void StartPathFinding(ref OctreeUtility.ToFind prevData)
    {
        Vector3 pos = pathComponent.pos;
        Vector3 end = prevData.point;

        // Subscribe before starting the search, so a result reported during FindPath still reaches
        // the handler.
        jpsComponent.PathFoundEvent += pathTrigger[0];
        jpsComponent.FindPath(ref pos, ref end);
    }

    /// <summary>
    /// This function is called when you intend to use the FindTargetTask without a wrapper. Will not immediately start the
    /// path until iteration is resumed.
    /// </summary>
    public void StartPathFinding(ref Vector3 end)
    {
        Vector3 pos = pathComponent.pos;
        jpsComponent.PathFoundEvent += pathTrigger[0];
        jpsComponent.FindPath(ref pos, ref end);
    }

    public void Cancel()
    {
        jpsComponent.EndPathIteration();

        parentTask.CreateCancel(this);
        CleanUp();
    }

    public void Complete()
    {
        CleanUp();
    }

    public void PathTrigger(List<Vector3> _path)
    {
        // The handler runs on its own boxed copy, so this flag only reflects completion of that
        // copy.
        if (IsComplete) return;

        // Persistent list whose ownership passes to MovementUtility.paths. It is disposed when the
        // next path replaces it.
        NativeList<Vector3> path = new NativeList<Vector3>(10, Allocator.Persistent);
        foreach (var item in _path)
        {
            path.Add(item);
        }

        int movementID = pathComponent.movementID;

        pathComponent.path = path;

        // The new path is stored before the old one is disposed, so the table never holds a
        // disposed list. The iterator resets to 0 so movement starts from the first point.
        NativeList<Vector3> old = MovementUtility.paths[movementID];
        MovementUtility.paths[movementID] = path;
        old.Dispose();
        MovementUtility.iterators[movementID] = 0;

        // The parent is notified before Complete, because CleanUp nulls parentTask.
        parentTask.CreateComplete(path);

        Complete();
    }

    public void FirstCycle()
    {
        jpsComponent.FirstCycle();
    }

    public void SyncedWorkPre()
    {
        jpsComponent.SyncedPre();
    }

    public bool Equals(ITask other)
    {
        return (other.ID == ID);
    }

    public void CleanUp()
    {
        // Unsubscribes first; jpsComponent is never nulled, so it is still usable here.
        Dispose();
        pathComponent = null;
        AttachedGO = null;
        parentTask = null;
        IsComplete = true;
    }

    public void Dispose()
    {
        jpsComponent.PathFoundEvent -= pathTrigger[0];
    }

    public void SecondCycle()
    {
        
    }

    public void SyncedWorkPost()
    {
        
    }
}

using System;
using System.Collections.Generic;
using FlexibleNativeTypes;
using Pathfinding;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;

/// <summary>
/// Per-agent raycast pathfinder. The search grows from the agent's position: each cycle pops the open node with
/// the lowest fScore and casts one ray from it at the target. When that ray is unobstructed the path is the node's
/// chain back to the start, then the target. Otherwise rays along the manager's cast directions add the points
/// beside the surfaces they hit (or far along the free ones) to the open set. The jobs run in FirstCycle; SyncedPre
/// hands the result on through PathFoundEvent, an empty path when the open set runs dry or the target ray has
/// failed more often than the data allows.
/// </summary>
[RequireComponent(typeof(AgentIdComponent))]
public class JPSComponent : MonoBehaviour, ICustomEntityBase, IDisposable
{
    public LineRenderer lr;
    public event Action<List<Vector3>> PathFoundEvent;

    public int CompID => GetComponent<AgentIdComponent>().compId;

    private JPSNodeSoA inUse;
    private NativeVec3Hashset closedSet;
    private NativeNodeHeap openSet;
    private NativeArray<RaycastCommand> targetCommand, searchCommands;
    private NativeArray<RaycastHit> targetHit, searchHits;
    private NativeArray<int> casterID;

    private Vector3 end;
    private bool searching;
    private int failedCasts;
    private List<Vector3> result;
    private bool disposed;

    private void Awake()
    {
        lr = GetComponentInChildren<LineRenderer>();
    }

    private void Start()
    {
        int rays = JPSComponentManager.Instance.castDir.Length;
        targetCommand = new NativeArray<RaycastCommand>(1, Allocator.Persistent);
        targetHit = new NativeArray<RaycastHit>(1, Allocator.Persistent);
        searchCommands = new NativeArray<RaycastCommand>(rays, Allocator.Persistent);
        searchHits = new NativeArray<RaycastHit>(rays, Allocator.Persistent);
        casterID = new NativeArray<int>(1, Allocator.Persistent);

        AgentToRenderers.Instance.AddAgent(GetComponentInChildren<MeshRenderer>(), CompID);
    }

    public void FindPath(ref Vector3 start, ref Vector3 goal)
    {
        EndPathIteration();

        end = goal;
        inUse = new JPSNodeSoA(true);
        closedSet = new NativeVec3Hashset(true);
        openSet = new NativeNodeHeap(inUse);

        Vector3 dir = (goal - start).normalized;
        openSet.Push(inUse.Add(ref start, ref end, ref dir));
        closedSet.Add(JPSNodeUtility.GenCompPos(ref start));

        failedCasts = 0;
        searching = true;
    }

    // Runs up to cycleCount search cycles
    public void FirstCycle()
    {
        if (!searching || result != null) return;

        var manager = JPSComponentManager.Instance;
        JPSDataSO data = manager.data;

        for (int i = 0; i < data.cycleCount && result == null; i++)
        {
            new JPSGetCurrentNodeSingle
            {
                raycastCommand = targetCommand,
                casterID = casterID,
                targetPos = end,
                mask = data.Layer_Mask,
                compID = CompID,
                inUse = inUse,
                openSet = openSet
            }.Schedule().Complete();

            int current = casterID[0];
            if (current == -1)
            {
                result = new List<Vector3>();
                break;
            }

            RaycastCommand.ScheduleBatch(targetCommand, targetHit, 1).Complete();
            if (targetHit[0].normal == Vector3.zero)
            {
                result = PathTo(current);
                break;
            }

            if (++failedCasts > data.pathFailThreshold)
            {
                result = new List<Vector3>();
                break;
            }

            JobHandle setup = new JPSSetupRaySearchSingle
            {
                raycastCommands = searchCommands,
                castDir = manager.castDir,
                casterID = casterID,
                rayDist = data.Ray_Dist,
                mask = data.Layer_Mask,
                inUse = inUse
            }.Schedule(searchCommands.Length, 8);

            JobHandle cast = RaycastCommand.ScheduleBatch(searchCommands, searchHits, 8, setup);

            new JPSWorkerRaySingle
            {
                hits = searchHits,
                castDir = manager.castDir,
                casterID = casterID,
                compID = CompID,
                rayDist = data.Ray_Dist,
                inUse = inUse,
                closedSet = closedSet,
                openSet = openSet,
                end = end
            }.Schedule(searchHits.Length, 8, cast).Complete();
        }
    }

    // Hands a finished search on
    public void SyncedPre()
    {
        if (result == null) return;

        List<Vector3> path = result;
        EndPathIteration();

        lr.positionCount = path.Count;
        lr.SetPositions(path.ToArray());
        PathFoundEvent?.Invoke(path);
    }

    // The chain of prevIDs from the start to the node, then the target
    private List<Vector3> PathTo(int node)
    {
        var path = new List<Vector3> { end };
        for (int i = node; i != -1; i = inUse.prevIDs[i])
        {
            path.Insert(0, inUse.positions[i]);
        }
        return path;
    }

    public void EndPathIteration()
    {
        if (searching)
        {
            inUse.Dispose();
            closedSet.Dispose();
        }
        searching = false;
        result = null;
    }

    public void Dispose()
    {
        if (disposed) return;
        disposed = true;

        EndPathIteration();
        targetCommand.Dispose();
        targetHit.Dispose();
        searchCommands.Dispose();
        searchHits.Dispose();
        casterID.Dispose();
    }
}

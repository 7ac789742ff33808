using System.Runtime.CompilerServices;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;

/** 
 * Component added to entities that are supposed to spread light. 
 * Sends out a bunch of raycasts inside the explore manager to simulate vision, mark new tiles as explored
 */
[DisallowMultipleComponent]
[RequireComponent(typeof(AgentIdComponent))]
public class OctreeExploreComponent : MonoBehaviour, ICustomEntityBase
{
    public NativeArray<RaycastCommand> rayCommands;
    public NativeArray<RaycastHit> rayHits;
    public NativeArray<SpatialPartitioning.RaycastData> rayOuts;
    public NativeArray<SpatialPartitioning.DLLExploreOut> dllData;

    // Parameters for sent out rays
    public OctreeExploreDataSO data;

    // Local references
    private JobMovement.BaseMovement moveComp;

    public bool DebugViewExplored;
    public bool DebugViewUnExplored;

    public int id; // Component Instance id

    // Handles for jobs    
    public JobHandle lateUpdateHandle; // expliration cycle pass
    private JobHandle finalHandle; // sync handle

    private void Start()
    {
        id = GetComponent<AgentIdComponent>().compId;
        // All four arrays hold exactly numPoints entries, the same count Init uses to build
        // rayDirs, so every job can use one index across commands, hits, outputs and directions.
        rayCommands = new NativeArray<RaycastCommand>(data.numPoints, Allocator.Persistent);
        rayHits = new NativeArray<RaycastHit>(data.numPoints, Allocator.Persistent);
        rayOuts = new NativeArray<SpatialPartitioning.RaycastData>(data.numPoints, Allocator.Persistent);
        dllData = new NativeArray<SpatialPartitioning.DLLExploreOut>(data.numPoints, Allocator.Persistent);
        // Set references
        moveComp = GetComponent<JobMovement.BaseMovement>();
    }

    // Actual logic
    // Write movement directions to raycommands, wait for movement job to finish, send out rays
    private JobHandle JobCycle()
    {
        // A disposed octree means the shared native state is gone, so nothing is scheduled and the
        // last handle is returned unchanged.
        if (SpatialPartitioning.OctreeUtility.octree.disposed)
            return lateUpdateHandle;

        // Copy direction of movement to ray origin
        var setupRayJob = new SpatialPartitioning.SetupRayCastSingleJob()
        {
            pos = moveComp.pos,
            commands = rayCommands,
            mask = data.mask
        };
        // Convert raycast/raycommand to struct to deal with reference types in jobs (e.g. RaycastHit)
        var setupExpJob = new SpatialPartitioning.SetupExploreRayJob()
        {
            commands = rayCommands,
            hits = rayHits,
            outData = rayOuts
        };
        // Explore based on threeshold value

        var exploreJob = new SpatialPartitioning.ExploreTreeJob()
        {
            inData = rayOuts,
            explorationLayer = data.explorationLayer,
            dllData = dllData,
    
            PoolMemory = true,
        };

        // Make sure that the new positions of movespeed circle don't interfere with the raycasting
        var setupRayHandle = setupRayJob.Schedule(rayCommands.Length, 1, lateUpdateHandle);
        // The batch writes rayHits from rayCommands, so it must wait for the setup job that fills
        // the commands.
        var cmdHandle = RaycastCommand.ScheduleBatch(rayCommands, rayHits, 1, setupRayHandle);
        var combHandle = JobHandle.CombineDependencies(setupRayHandle, cmdHandle);

        // Reads both commands and hits, so it has to wait for the raycast batch.
        var setupExpHandle = setupExpJob.Schedule(rayCommands.Length, 1, combHandle);
        // Last for explore job
        var exploreHandle = exploreJob.Schedule(rayHits.Length, 1, setupExpHandle);

        // The next cycle's setup job depends on this handle, so it also waits for the pathfinder's
        // findPointHandle before writing new ray origins.
        lateUpdateHandle = JobHandle.CombineDependencies(
            JobMovement.PathFinderManager.findPointHandle, exploreHandle);

        return lateUpdateHandle;
    }

    // One "Cycle" represents the start of this mess (start by job above)
    // and the end of this mess by piping the circle to the render thread
    // Which is done technically after the Jobs are scheduled
    // To get rid of the weak spots during frame drops, 
    // divide the cycle into execution (job/render thread start) and sync (render thread display) parts
    public JobHandle EndFrameStartCycle() 
    {
        // Sync previous job cycle(s)
        JobHandle.CombineDependencies(JobMovement.MovementManager.finalHandle, finalHandle).Complete();
        // Visualize rays (for debugging only)
        if (drawRays)
        {
            var dirs = SpatialPartitioning.OctreeUtility.rayDirs;
            for (int i = 0; i < dirs.Length; i++)
            {
                    // A distance of 0 means the ray hit nothing, so it is drawn 10000 units long.
                    var dist = rayHits[i].distance > 0 ? rayHits[i].distance : 10000;
                    Debug.DrawRay(transform.position, (dirs[i] * dist), Color.green);
            }
        }
        
        return JobCycle();
    }

    public bool drawRays;
    public void OnDrawGizmos()
    {
    }
    
    // Allow this cycle to be pipelined with other entities, "complete" other entities between start and end
    public JobHandle EndFrameComplete()
    {
        // This stored handle is what the next EndFrameStartCycle completes, so starting a cycle
        // and syncing it happen in separate calls.
        finalHandle = lateUpdateHandle; // store reference to late update so this entity is complete before its reference is destroyed
        return finalHandle;
    }

    private bool destroyed = false;

     public int CompID {get {return id;}}


    // Cleanup on Scene change
    public void Destroy()
    {
        // Both the manager and OnDestroy call this, and disposing a NativeArray twice throws.
        if (destroyed)
            return;
        destroyed = true;
        // Never assume anything has properly updated on end
        finalHandle.Complete();
        lateUpdateHandle.Complete();

        rayCommands.Dispose();
        rayHits.Dispose();
        rayOuts.Dispose();
        dllData.Dispose();
    }

    // Cleanup on Item Destroyed 
    private void OnDestroy()
    {
        Destroy();
    }
}

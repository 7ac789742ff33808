/*
 * Builds an octree from the colliders inside the OctreeHead cube, sets up the shared OctreeUtility
 * state, and then runs the ray jobs of every OctreeExploreComponent in four staggered groups.
 * FirstCycle finishes each group member's previous cycle and schedules its next raycast and
 * explore jobs, collecting their handles. SecondCycle then passes each member's latest handle back
 * to it, so the next start of that group waits on it. Destroy tears down the entities first,
 * completes outstanding jobs, and only then frees the shared octree and ray directions.
 */
using System.Collections.Generic;
using UnityEngine;
using Unity.Jobs;
using Unity.Collections;
using JobMovement;
using System.Runtime.InteropServices;
using FlexibleNativeTypes;
using PointCloud;
using SpatialPartitioning;

/** 
* The IBaseManager for entities sending out rays as described within OctreeExploreComponent
*/
public class OctreeExploreManager : MonoBehaviour, IBaseManager
{
    // Reference to octree data and shared structures that need to be initialized
    public OctreeExploreDataSO data;

    public static JobHandle lateUpdateHandle; // movement handle
    public static JobHandle clearUnexploreHandle;
    private JobHandle finalHandle;

    // Visualization data
    Ray[] rays;
    float[] hitDists;

    private int numBots; // number of bots filling node

    // References to All Scripts in this scene
    public OctreeExploreComponent[] entities;

    // Reference for singlejob raycast POC
    public GameObject caster;



    //  Start is called before the first frame update
    void Start()
    {
        Debug.Log("Oct Manager start");
        var parent = FindObjectOfType<OctreeHead>();
        // The root is a cube with edge parent.scale centred on the head; OverlapBox takes its
        // extents, which are half that size.
        var bounds = new Bounds(parent.transform.position, Vector3.one * parent.scale);
        Collider[] col = Physics.OverlapBox(bounds.center, bounds.extents, Quaternion.identity, data.mask);

        // Only collider bounds on data.mask become octree obstacles, and the same array is kept in
        // OctreeUtility.
        var obstacles = new Bounds[col.Length];
        for (int i = 0; i < col.Length; i++)
            obstacles[i] = col[i].bounds;



        var oc = new Octree(bounds, obstacles, 0, data.maxLayers);
        OctreeUtility.obstacles = obstacles;

        Debug.Log(oc.Capacity);

        var moveManager = GetComponent<MovementManager>();

        entities = FindObjectsOfType<OctreeExploreComponent>();
        // Sorting by CompID fixes the entity order, so each entity stays in the same stagger group
        // on every frame.
        System.Array.Sort(entities, (x, y) => { return x.CompID.CompareTo(y.CompID); });

        // Init must run after the octree is built: it keeps the octree's unmanaged pointer and
        // creates rayDirs from data.numPoints for the entity jobs to index.
        OctreeUtility.Init(data.numPoints, oc, moveManager, this);

        // Re-arms the guard so that Destroy runs again for this setup.
        destroyed = false;
    }

    public void SyncedWorkPre()
    {
        clearUnexploreHandle.Complete();
    }

    public void SyncedWorkPost()
    {
        clearUnexploreHandle.Complete();
    }

    private void DrawUnexplored()
    {
        var ptManager = PointCloudManager_PerFrame.Instance;
        var unexpColor = new Color(0.9f, 0.3f, 0.3f);
        var limboColor = new Color(0.4f, 0.4f, 0.8f);

        Vector3 center, size;
        center = size = Vector3.zero;
        var limbo = OctreeUtility.limbo;
        // The sets are copied to arrays before iterating. Points whose bitData byte is zero are
        // skipped, and the rest are drawn at their octant bounds.
        int[] limboArray = new int[limbo.Count];
        limbo.CopyTo(limboArray, 0);

        foreach (var point in limboArray)
        {
            try {
            if ((byte)OctreeUtility.octree.bitData[point] != 0) {
            OctreeUtility.GetBoundsFromInt(point, ref center, ref size);
            var pt = new Point() { pos = center, scale = size, color = limboColor };
            ptManager.AddPoint(ref pt);
            }
            }
            finally {
                
            }
        }

        var unexplored = OctreeUtility.unexplored;
        int[] unexploredArray = new int[unexplored.Count];
        unexplored.CopyTo(unexploredArray, 0);
        foreach (var point in unexploredArray)
        {
            if ((byte)OctreeUtility.octree.bitData[point] != 0) {
            OctreeUtility.GetBoundsFromInt(point, ref center, ref size);
            var pt = new Point() { pos = center, scale = size, color = unexpColor };
            ptManager.AddPoint(ref pt);
            }
        }
    }
    public void FirstCycle() 
    {
        // Staggering: important for scaling, each entities is placed in 4 groups with a modulo operation
        // Gets round robin of 0 - number of entities
        int cycleTime = 4;
        var frameNum = Time.frameCount % cycleTime;
        // With 10 entities groupSize is 2: frames 0, 1 and 2 handle indices 0–1, 2–3 and 4–5, and
        // frame 3 takes 6–9, including the remainder. With fewer than four entities groupSize is
        // 0, so only frame 3 handles them all.
        var groupSize = entities.Length / cycleTime;
        
        var start = frameNum * groupSize;
        var end = start + groupSize;
        
        if(frameNum == (cycleTime-1))
            end = entities.Length;

        for (int i = start; i < end; i++)
        {
            var e = entities[i];
            if(!e.enabled)
                continue;
            // EndFrameStartCycle first completes the entity's previous cycle and then schedules
            // new jobs. The handles accumulate in finalHandle until Destroy.
            finalHandle = JobHandle.CombineDependencies(finalHandle, e.EndFrameStartCycle());
        }


    } 

    public void SecondCycle()
    {  
        int cycleTime = 4;
        // This must pick the same group as FirstCycle in the same frame, or an entity never
        // receives its handle back.
        var frameNum = Time.frameCount % cycleTime;
        var groupSize = entities.Length / cycleTime;
        
        var start = frameNum * groupSize;
        var end = start + groupSize;

        if(frameNum == (cycleTime-1))
            end = entities.Length;

        for (int i = start; i < end; i++)
        {
            var e = entities[i];
            if(!e.enabled)
                continue;
            // Stores the just-scheduled handle in the entity, so its next EndFrameStartCycle, four
            // frames later, completes it.
            e.EndFrameComplete();
        }
    }
    private bool destroyed;


    // Cleanup on Scene change
    public void Disable()
    {
        Destroy();
    }

    public void Destroy()
    {
        if (destroyed)
            return;
        destroyed = true;
        

        // Each entity completes its own jobs and frees its arrays before the shared state is
        // released.
        foreach (OctreeExploreComponent entity in entities)
        {
            entity.Destroy();
        }

        // Never assume anything has properly updated on end
        finalHandle.Complete();
        
        // Disposed last because scheduled jobs read rayDirs and the octree through OctreeUtility.
        OctreeUtility.Dispose();
    }

    public void ToggleViewUnexplored(bool value)
    {
        // Writes to the shared asset, so every holder of this data sees the change.
        data.DebugViewUnExplored = value;
    }

    // Cleanup on Item Destroyed 
    void OnDestroy() {
        Destroy();
    }

    // DLL import functions
    [DllImport("libOctreeCPP", CallingConvention = CallingConvention.Cdecl)]
    private static extern DLLExploreOut RayIntersectExplore(Ray r, float dist, int expLayer, System.IntPtr octreePtr);
    [DllImport("libOctreeCPP", CallingConvention = CallingConvention.Cdecl)]
    private static extern DLLExploreOut BatchRayIntersectExplore(int numRays, System.IntPtr r, System.IntPtr dist, int expLayer, int capacity, System.IntPtr octreePtr);

    public float Priority {get{ return data.executionPriority;}}
}


// Entity that works as the theoretically largest octree boundary and parent of the octree tree
public class OctreeHead : MonoBehaviour 
{
    /// <summary>
    /// Edge length of the cube that Start uses as the octree root bounds.
    /// </summary>
    public float scale;

    private void OnDrawGizmos() {
        Gizmos.DrawWireCube(transform.position, Vector3.one * scale);
    }
}

public class OctreeIntersectTest : MonoBehaviour 
{
    public OctreeIntersectTest() {

    }
}

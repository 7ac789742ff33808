/*
 * Simulates planar lidar for every RaycastLidarComponent in the scene with batched physics
 * raycasts. Awake builds raysPerCaster evenly spaced horizontal directions and persistent buffers
 * sized casters times rays. Each FirstCycle, once the previous chain has finished, JobCycle
 * schedules three dependent jobs: build rotated ray commands, run them, and turn hits into
 * distances with +Infinity for misses. SecondCycle completes that chain and serves at most one
 * queued request, resampling one caster's distances into a new list that a coroutine passes to the
 * request's callback. Every scheduled job chains through finalHandle, which keeps reads after
 * writes.
 */
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using FlexibleNativeTypes;
using JobMovement;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;
using UnityEngine.Jobs;

public class RaycastLidarManager : MonoBehaviour, IBaseManager
{
    #region Singleton
    private static RaycastLidarManager _instance;
    public static RaycastLidarManager Instance { get { return _instance; } private set { _instance = value; } }
    #endregion Singleton

    public float executionPriority;
    public bool DebugDrawMap;

    #region IBaseManagerStuff
    public float Priority
    {
        get
        {
            return executionPriority;
        }
    }
    #endregion

    Transform[] lidarXforms;
    TransformAccessArray xformAccess;

    public int raysPerCaster;
    /// <summary>
    /// raysPerCaster times numCasters; ray r of caster c sits at index c * raysPerCaster + r in
    /// every per-ray buffer, so 360 rays and 3 casters give 1080.
    /// </summary>
    private int totalRays;
    private int numCasters;

    /// <summary>
    /// Tail of the current job chain; each new job depends on it and replaces it.
    /// </summary>
    JobHandle finalHandle;

    /// <summary>
    /// Lets Destroy run once even when both Disable and OnDestroy call it, so nothing is disposed
    /// twice.
    /// </summary>
    private bool destroyed;

    private struct GetRotationJob : IJobParallelForTransform
    {
        [WriteOnly]
        public NativeList<Quaternion> rotations;
        [WriteOnly]
        public NativeList<Vector3> positions;

        public void Execute(int index, TransformAccess transform)
        {
            rotations[index] = transform.rotation;
            positions[index] = transform.position;
        }
    }

    /// <summary>
    /// Pending lidar requests; SecondCycle takes at most one per call, so the rest wait for later
    /// cycles.
    /// </summary>
    public ConcurrentQueue<GetLidarArgs> commands;
    public struct GetLidarArgs
    {
        public int index;
        public int size;
        public float range;
        public System.Action<NativeList<float>> callback;
    }

    private struct SetupRaycastJob : IJobParallelFor
    {
        [WriteOnly]
        public NativeArray<RaycastCommand> commands;
        [ReadOnly]
        public NativeList<Quaternion> rotations;
        [ReadOnly]
        public NativeList<Vector3> directions;
        [ReadOnly]
        public NativeList<Vector3> positions;
        public int groupSize;

        public void Execute(int index)
        {
            // The flat index splits into caster and ray: with groupSize 360, index 725 is caster
            // 2, ray 5.
            int rayCasterIdx = index / groupSize;
            int indexInGroup = index % groupSize;
            // The caster's rotation turns the shared horizontal direction into world space.
            Vector3 dir = rotations[rayCasterIdx] * directions[indexInGroup];
            commands[index] = new RaycastCommand(positions[rayCasterIdx], dir);
        }
    }

    private struct InterpLidarJob : IJobParallelFor
    {
        public NativeList<float> hitDist;
        public NativeList<float> outputHits;
        public int offset;
        public int range;
        public void Execute(int index)
        {
            // Output slot becomes a fractional ray position: with capacity 720 and range 360,
            // index 101 gives o = 50.5, so min 50 and pct 0.5 blend rays 50 and 51 halfway.
            float pct = Mathf.InverseLerp(0.0f, outputHits.Capacity, index);
            float o = range * pct;
            int min = (int)o;
            pct = Mathf.Repeat(o, 1.0f);

            // Shifts into this caster's block of hitDist.
            min += offset;
            float inter;
            // The last ray has no right neighbour, so from there on its distance is copied
            // unchanged.
            if (min + 1 < offset + range)
            {
                // a miss is +Infinity, which a lerp turns into NaN: next to one the nearer sample stands
                if (float.IsInfinity(hitDist[min]) || float.IsInfinity(hitDist[min + 1]))
                    inter = pct < 0.5f ? hitDist[min] : hitDist[min + 1];
                else
                    inter = Mathf.Lerp(hitDist[min], hitDist[min + 1], pct);
            }
            else
            {
                inter = hitDist[offset + range - 1];
            }
            outputHits[index] = inter;
        }
    }

    private struct ProcessRayJob : IJobParallelFor
    {
        public NativeArray<RaycastHit> hits;
        public NativeList<float> hitDists;

        public void Execute(int index)
        {
            RaycastHit h = hits[index];
            // A zero normal is read as a ray that hit nothing, giving +Infinity instead of the
            // hit's zero distance.
            if (h.normal != Vector3.zero)
            {
                hitDists[index] = h.distance;
            }
            else
            {
                hitDists[index] = float.PositiveInfinity;
            }
        }
    }

    NativeArray<RaycastCommand> raycastCommands;
    NativeArray<RaycastHit> raycastHits;
    NativeList<Vector3> directions;
    NativeList<Vector3> hitPositions;
    NativeList<float> hitDists;
    NativeList<byte> hitNoHit;

    private void Start()
    {
    }

    private void Awake()
    {
        Instance = this;
        RaycastLidarComponent[] raysTemp = FindObjectsOfType<RaycastLidarComponent>();
        lidarXforms = new Transform[raysTemp.Length];
        numCasters = lidarXforms.Length;
        Debug.Log("xform Length " + numCasters);
        for(int i = 0; i < numCasters; i++)
        {
            lidarXforms[i] = raysTemp[i].transform;
        }
        totalRays = raysPerCaster * numCasters;

        xformAccess = new TransformAccessArray(lidarXforms);
        raycastCommands = new NativeArray<RaycastCommand>(totalRays, Allocator.Persistent);
        raycastHits = new NativeArray<RaycastHit>(totalRays, Allocator.Persistent);
        directions = new NativeList<Vector3>(raysPerCaster, Allocator.Persistent);
        hitNoHit = new NativeList<byte>(totalRays, Allocator.Persistent);
        hitPositions = new NativeList<Vector3>(totalRays, Allocator.Persistent);
        hitDists = new NativeList<float>(totalRays, Allocator.Persistent);

        // Angles are evenly spaced round the Y axis in the XZ plane: 4 rays give 0, 90, 180 and
        // 270 degrees.
        float degreeInc = Mathf.PI * 2.0f / raysPerCaster;
        Vector3 forward = Vector3.forward;
        for(int i = 0; i < raysPerCaster; i++)
        {
            forward = new Vector3(Mathf.Cos(degreeInc * i), 0.0f, Mathf.Sin(degreeInc * i)).normalized;
            directions[i] = forward;
        }

        commands = new ConcurrentQueue<GetLidarArgs>();
    }

    private void JobCycle()
    {
        // While the previous chain, including any lidar read, still runs, this cycle is skipped so
        // its buffers are not rewritten underneath it.
        if (!finalHandle.IsCompleted) return;
        // Caster rotations and positions come from MovementUtility's shared data, indexed per
        // caster.
        SetupRaycastJob setupJob = new SetupRaycastJob()
        {
            commands = raycastCommands,
            rotations = MovementUtility.rotData,
            directions = directions,
            positions = MovementUtility.posData,
            groupSize = raysPerCaster
        };


        ProcessRayJob processRay = new ProcessRayJob()
        {
            hits = raycastHits,
            hitDists = hitDists
        };

        // Each stage depends on the one before; 64 and 128 are the indices each worker takes per
        // batch.
        JobHandle sj = setupJob.Schedule(totalRays, 64, finalHandle);
        JobHandle rJob = RaycastCommand.ScheduleBatch(raycastCommands, raycastHits, 64, sj);
        //should be done as late in a frame as possible
        finalHandle = processRay.Schedule(totalRays, 128, rJob);

    }

    public void GetLidarData(GetLidarArgs args)
    {
        // Nothing here disposes this list, so whoever handles the callback owns it.
        NativeList<float> buffer = new NativeList<float>(args.size, Allocator.Persistent);
        InterpLidarJob job = new InterpLidarJob()
        {
            hitDist = hitDists,
            outputHits = buffer,
            offset = args.index * raysPerCaster,
            range = raysPerCaster,
        };

        // the next cycle's raycasts rewrite the distances this job reads
        JobHandle handle = job.Schedule(args.size, 32, finalHandle);
        finalHandle = handle;
        StartCoroutine(CompleteLidarJob(handle, buffer, args.callback));
    }

    /// <summary>
    /// Polls once per frame rather than blocking; Complete is still called before the main thread
    /// may read the list.
    /// </summary>
    public IEnumerator CompleteLidarJob(JobHandle h, NativeList<float> data, System.Action<NativeList<float>> callback)
    {
        while (!h.IsCompleted)
        {
            yield return null;
        }

        h.Complete();
        callback?.Invoke(data);
        yield break;
    }

    public void SecondCycle()
    {
        // Blocks until the raycasts and any earlier read finish, so hitDists is final before a new
        // request reads it.
        finalHandle.Complete();

        GetLidarArgs al;
        if (commands.Count > 0 && commands.TryDequeue(out al))
        {
            GetLidarData(al);
        }
    }

    public void SyncedWorkPost()
    {
    }

    public void FirstCycle()
    {
        JobCycle();
    }

    private void OnDestroy()
    {
        Destroy();
    }

    public void Disable()
    {
        Destroy();
    }
    public void Destroy()
    {
        if (destroyed) return;
        destroyed = true;
        xformAccess.Dispose();
        raycastCommands.Dispose();
        raycastHits.Dispose();
        directions.Dispose();
        hitPositions.Dispose();
        hitDists.Dispose();
        hitNoHit.Dispose();
    }

    public void SyncedWorkPre()
    {
    }
}

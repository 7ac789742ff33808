/*
 * Moves the active objects carrying HashTestComponent, found once at Start, along an oscillating
 * offset from their start positions, using two chained jobs each frame. Each computed position is
 * also inserted into a static concurrent spatial hash, which the gizmo pass draws as wire cubes.
 * Start fills persistent native arrays with the transforms and original positions. Update
 * schedules SetPosJob, which writes new positions and inserts them into the hash, then MoveJob,
 * which depends on it and copies those positions onto the transforms. Update completes both jobs
 * before it returns, and OnDestroy disposes the native containers.
 */
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;
using UnityEngine.Jobs;
using SpatialPartitioning;

public class HashPosition : MonoBehaviour
{
    #region HashTables
    static ConcurrentSpatialHash<Vector3> spatialHash;
    static object shLock;
    #endregion

    #region Job Data
    NativeArray<Vector3> originalPositions;
    NativeArray<Vector3> positions;
    TransformAccessArray xformAccess;
    int numComp;
    #endregion

    #region Debug Params
    public float hashScale = 1;
    public int numBuckets = 10;

    public float motionScale = 10;
    public float frequency = 1;
    #endregion

    #region Unity Functions
    void Start()
    {
        spatialHash = new ConcurrentSpatialHash<Vector3>(new V3Hash(hashScale), numBuckets);
        shLock = new object();

        var comps = FindObjectsOfType<HashTestComponent>();
        numComp = comps.Length;

        var trans = new Transform[numComp];
        // The array is persistent because it is read every frame by SetPosJob until OnDestroy
        // disposes it.
        originalPositions = new NativeArray<Vector3>(numComp, Allocator.Persistent);

        for (var i = 0; i < numComp; i++)
        {
            trans[i] = comps[i].transform;
            originalPositions[i] = trans[i].position;
        }

        xformAccess = new TransformAccessArray(trans);
        positions = new NativeArray<Vector3>(numComp, Allocator.Persistent);
    }

    void Update()
    {
        var setPosJob = new SetPosJob
        {
            oPos = originalPositions,
            newPos = positions,
            time = Time.time,
            frequency = frequency,
            motionScale = motionScale,
        }.Schedule(numComp, 64);

        new MoveJob
        {
            pos = positions
        }.Schedule(xformAccess, setPosJob).Complete();
    }

    void OnDestroy()
    {
        originalPositions.Dispose();
        positions.Dispose();
        xformAccess.Dispose();
    }

    void OnDrawGizmos()
    {
        // The hash is created in Start, so it is only iterated while playing.
        if (!Application.isPlaying) return;
        foreach (var p in spatialHash)
        {
            // The cube edge is 1/hashScale, so hashScale 2 draws cubes of side 0.5.
            Gizmos.DrawWireCube(p, Vector3.one / hashScale);
        }
    }
    #endregion

    #region Multithreading Functions
    struct SetPosJob : IJobParallelFor
    {
        [ReadOnly]
        public NativeArray<Vector3> oPos;
        [WriteOnly]
        public NativeArray<Vector3> newPos;
        public float time;
        public float frequency;
        public float motionScale;

        /// <summary>
        /// Rounds each component to the nearest whole number, so (1.4, 2.6, -1.7) becomes (1, 3,
        /// -2).
        /// </summary>
        public Vector3 GenCompPos(Vector3 v)
        {
            v.x = Mathf.Round(v.x);
            v.y = Mathf.Round(v.y);
            v.z = Mathf.Round(v.z);
            return v;
        }

        public void Execute(int index)
        {
            // lambda stays in [0, 1] and scales the x/y circle, so the circle's radius pulses
            // between 0 and motionScale.
            var lambda = Mathf.Abs(Mathf.Sin(time * .5f));
            var pos = new Vector3(Mathf.Cos(time * frequency) * lambda,
                Mathf.Sin(time * frequency) * lambda, Mathf.Cos(time * .5f)) * motionScale;
            // The offset is added to the start position, so every object traces the same path
            // around its own origin.
            pos += oPos[index];

            newPos[index] = pos;
            spatialHash.TryInsert(pos);
        }
    }

    struct MoveJob : IJobParallelForTransform
    {
        [ReadOnly]
        public NativeArray<Vector3> pos;
        public void Execute(int index, TransformAccess transform)
        {
            transform.position = pos[index];
        }
    }
    #endregion
}

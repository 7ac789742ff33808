/*
 * Spawns spawnCount copies of a prefab at random points within 100 units of the origin, then each
 * fixed step moves every copy round a radius-one circle in the XY plane about its spawn point
 * through a parallel transform job. Each copy has its own phase offset from 0 to 50, so t =
 * Time.time + offset drives cos and sin. Start fills the persistent native arrays and
 * TransformAccessArray that FixedUpdate hands to the job, and OnDestroy disposes of all three.
 */
using FlexibleNativeTypes;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;
using UnityEngine.Jobs;

public struct TestMove : IJobParallelForTransform
{
    [ReadOnly]
    public NativeArray<Vector3> initPos;
    [ReadOnly]
    public NativeArray<float> offset;
    public float time;
    public void Execute(int i, TransformAccess transform)
    {
        float t = time + offset[i];
        transform.position = initPos[i] + new Vector3(Mathf.Cos(t), Mathf.Sin(t), 0.0f);
    }
}

public class Test : MonoBehaviour
{
    public NativeArray<Vector3> spawnLocations;
    public TransformAccessArray xforms;
    public NativeArray<float> offset;

    public GameObject toSpawn;

    public int spawnCount;

    private void Start()
    {
        spawnLocations = new NativeArray<Vector3>(spawnCount, Allocator.Persistent);
        offset = new NativeArray<float>(spawnCount, Allocator.Persistent);
        Transform[] xs = new Transform[spawnCount];
        for(int i = 0; i < spawnCount; i++)
        {
            GameObject g = Instantiate(toSpawn, Random.insideUnitSphere * 100.0f, Quaternion.identity);
            Transform t = g.transform;
            spawnLocations[i] = t.position;
            xs[i] = t;
            offset[i] = Random.value * 50.0f;
        }
        xforms = new TransformAccessArray(xs);
    }

    /// <summary>
    /// Rebuilds on the main thread the same position the job writes for index i, without reading
    /// the transform.
    /// </summary>
    public Vector3 GetPos(int i)
    {
        float t = Time.time + offset[i];
        return spawnLocations[i] + new Vector3(Mathf.Cos(t), Mathf.Sin(t), 0.0f);
    }

    private void FixedUpdate()
    {
        TestMove job = new TestMove()
        {
            initPos = spawnLocations,
            offset = offset,
            time = Time.time
        };

        JobHandle handle = job.Schedule(xforms);
        handle.Complete();
    }

    private void OnDestroy()
    {
        spawnLocations.Dispose();
        xforms.Dispose();
        offset.Dispose();
    }
}

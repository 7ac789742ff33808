using UnityEngine;
using Unity.Jobs;
using Unity.Collections;
using Unity.Burst;
using System.Linq;


namespace SpatialPartitioning
{
    // ParallelFor-Job based on the index in the transforms list
    // Write Direction to the raycommands native array 
    internal struct SetupRayCast : IJobParallelFor
    {
        [ReadOnly]
        public NativeArray<Vector3> positions;

        [WriteOnly]
        public NativeArray<RaycastCommand> commands;

        // mask to use in raycast
        [ReadOnly]
        public LayerMask mask;

        public void Execute(int index)
        {
            var dirs = OctreeUtility.rayDirs;
            // Commands are laid out in blocks of dirs.Length per position; with 100 directions,
            // index 250 is position 2, direction 50.
            var realIndex = index / dirs.Length;
            commands[index] = new RaycastCommand(positions[realIndex], dirs[index % dirs.Length], float.MaxValue, (int) mask);
        }
    }

    // Since RaycastHit is a reference struct type it will not work as an outdata in Jobs
    // Use this struct instead
    public struct RaycastData
    {
        /// <summary>
        /// Plain value fields instead of RaycastHit, so the struct can be written from a job.
        /// </summary>
        public readonly Ray ray;
        public readonly float dist;

        public RaycastData(Ray _ray, float _dist)
        {
            ray = _ray;
            dist = _dist;
        }
    }

    // ParallelFor-Job based on the index in the raycommands list
    // Convert command and hit to neutral struct type (RaycastHit is reference type that is not supported in jobs)
    internal struct SetupExploreRayJob : IJobParallelFor
    {
        [ReadOnly]
        public NativeArray<RaycastCommand> commands;

        [ReadOnly]
        public NativeArray<RaycastHit> hits;

        [WriteOnly]
        public NativeArray<RaycastData> outData;
        
        public void Execute(int i)
        {
            float dist = hits[i].distance;
            // if no collider hit, write highest possible number
            var distP = (dist > 0) ? dist : float.MaxValue; 
            outData[i] = new RaycastData(
                new Ray(commands[i].from, commands[i].direction), 
                distP
                ); 
        }
    }


    // ParallelFor-Job based on the index in the raycommands list
    // Explore the found ray through the DLL
    internal struct ExploreTreeJob : IJobParallelFor
    {
        [ReadOnly]
        public NativeArray<RaycastData> inData;

        [WriteOnly]
        public NativeArray<DLLExploreOut> dllData;
        
        public byte explorationLayer;
        
        public bool PoolMemory;
        

        public void Execute(int i)
        {
            RaycastData tData = inData[i];
            // SetupExploreRayJob never writes 0 here, because misses become float.MaxValue.
            if (tData.dist == 0) // No hit
            {
                return;
            }               

            // Runs in parallel and calls native code that writes into the shared explored,
            // unexplored and limbo sets.
            OctreeUtility.RayExplore(ref tData, i);            
        }
    }

    // ParallelFor-Job based on the index in the raycommands list
    // Send out all ray directions from a single position
    internal struct SetupRayCastSingleJob : IJobParallelFor
    {
        [WriteOnly]
        public NativeArray<RaycastCommand> commands;

        // mask to use in raycast
        [ReadOnly]
        public LayerMask mask;

        public Vector3 pos;

        public void Execute(int i)
        {
            // i indexes rayDirs directly, so commands must not be longer than rayDirs.
            commands[i] = new RaycastCommand(pos, OctreeUtility.rayDirs[i], float.MaxValue, (int) mask);
        }
    }
}

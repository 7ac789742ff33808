/*
 * Finds which agents can see each other by raycasting between every pair of NeighborComComponent
 * positions in jobs, and writes the results into NeighborUtility.NeighborMask. Awake collects and
 * sorts the components and allocates one command and one hit per ordered pair. FirstCycle starts a
 * new round only after the previous job chain has finished: a setup job fills the commands, a
 * batched raycast fills the hits, and a final job turns the hits into bits. Destroy waits for that
 * chain and frees the arrays and the shared mask.
 */
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;

namespace NearestNeighbor
{
    public class NeighborManager : MonoBehaviour, IBaseManager
    {
        public NeighborData data;
        public float currentTime;
        public bool waiting = false;

        private NativeArray<RaycastCommand> commands;
        private NativeArray<RaycastHit> hits;
        private JobHandle getNeighborsHandle;
        private JobHandle batchHandle;

        public NeighborComComponent[] components;

        public float Priority
        {
            get
            {
                return data.Priority;
            }
        }

        public void Destroy()
        {
            // After the first call commands is disposed and IsCreated is false, so the second call
            // from Disable or OnDestroy returns here.
            if (!commands.IsCreated) return;
            // Jobs may still be writing commands and hits, so they finish before the arrays are
            // freed.
            getNeighborsHandle.Complete();
            commands.Dispose();
            hits.Dispose();
            NeighborUtility.Dispose();
        }

        private void Awake()
        {
            components = FindObjectsOfType<NeighborComComponent>();
            // Sorting by MovementID fixes the array order by id instead of by scene search order.
            System.Array.Sort(components, (x, y) => x.MovementID.CompareTo(y.MovementID));

            NeighborUtility.Init(components.Length);
                        
            // One ray per ordered pair, self pairs included: 3 agents give 9 commands and 9 hits.
            int rayCount = components.Length * components.Length;
            commands = new NativeArray<RaycastCommand>(rayCount, Allocator.Persistent);
            hits = new NativeArray<RaycastHit>(rayCount, Allocator.Persistent);
            if (components.Length < 2) enabled = false;
        }

        private void Start()
        {
            currentTime = data.timeToWait;
            waiting = false;
        }

        public void Disable()
        {
            Destroy();
        }

        // a manager disabled in Awake is not in the managers' cycle, so it releases its arrays here
        private void OnDestroy()
        {
            Destroy();
        }

        public void FirstCycle()
        {
            // A round still in flight is left alone, so at most one chain uses the shared arrays
            // at a time.
            if (!getNeighborsHandle.IsCompleted) return;
            waiting = false;

            NeighborSetupRaycast raysPrep = new NeighborSetupRaycast()
            {
                commands = commands,
                positions = JobMovement.MovementUtility.posData,
                mask = data.layerMask,
                groupSize = components.Length
            };

            NeighborRayHitToArray check = new NeighborRayHitToArray()
            {
                hits = hits,
                bitArr = NeighborUtility.NeighborMask,
                groupSize = components.Length
            };

            // Each stage depends on the one before it, and the first depends on the previous
            // round's final job.
            var start = raysPrep.Schedule(commands.Length, 32, getNeighborsHandle);
            batchHandle = RaycastCommand.ScheduleBatch(commands, hits, 32, start);

            getNeighborsHandle = check.Schedule(commands.Length, 32, batchHandle);

            currentTime = 0;
        }


        public void SecondCycle()
        {
           
        }

        public void SyncedWorkPost()
        {
            if (data.DebugViewConnection)
            {
                
            }
        }

        public void SyncedWorkPre()
        {
            
        }
    }
}

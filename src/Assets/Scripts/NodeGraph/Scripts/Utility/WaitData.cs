/*
 * Per-item moving and waiting flags for jobs, a job that clears them, and a job that asks
 * OctreeUtility for the closest unexplored point from a position.
 */
using System;
using Unity.Jobs;
using Unity.Mathematics;
using Unity.Collections;
using Unity.Burst;
using SpatialPartitioning;
using FlexibleNativeTypes;
using UnityEngine;

namespace JobMovement
{
    public struct WaitData : IEquatable<WaitData>
    {
        /// <summary>
        /// Flags are stored as bytes behind bool properties; any non-zero byte reads as true.
        /// </summary>
        private byte moving;
        private byte waiting;

        public bool Moving
        {
            get => moving != 0;

            set => moving = (byte)(value ? 1 : 0);
        }

        public bool Waiting
        {
            get => waiting != 0;

            set => waiting = (byte)(value ? 1 : 0);
        }

        public bool Equals(WaitData other)
        {
            return this.moving == other.moving && this.waiting == other.waiting;
        }
    }

    struct InitWaitData : IJobParallelFor
    {
        public NativeArray<WaitData> waitVars;

        public void Execute(int i)
        {
            // NativeArray's indexer returns a copy, so the struct is changed and written back.
            WaitData wd = waitVars[i];
            wd.Moving = false;
            wd.Waiting = false;

            waitVars[i] = wd;
        }
    }

    public struct FindNextJob : IJob
    {
        public Vector3 pos;
        [WriteOnly]
        public NativeList<OctreeUtility.ToFind> result;

        public void Execute()
        {
            OctreeUtility.ToFind nextPoint = OctreeUtility.FindClosestUnexploredTiered(ref pos);

            // Writes to index 0, so result must already hold at least one element.
            result[0] = nextPoint;
        }
    }
}

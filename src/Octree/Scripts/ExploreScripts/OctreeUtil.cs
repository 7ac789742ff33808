using System.Collections.Generic;
using UnityEngine;
using Unity.Collections;
using JobMovement;
using Unity.Mathematics;
using System.Collections.Concurrent;
using System.Threading;
using FlexibleNativeTypes;
using System.Runtime.InteropServices;
using System;

// Octree and Raycast related data structures for quick looup on IBaseManager traceback
// Also functions i couldn't work around... 



namespace SpatialPartitioning 
{ 
    // Shared exploration state and native octree calls
    // Also implements a queue for comparatively expensive freeing of unmanaged memory from cpp
    public static class OctreeUtility
    {
        // stores handles and data to be used in jobs

        // explored nodes
        public static NativeIntHashset explored;
        // unexplored nodes
        public static NativeIntHashset unexplored;
        // explored nodes that have not been "verified" by the previous octree build (bubble inner nodes)
        public static NativeIntHashset limbo;

        // memory blocks to free
        // Transfer outside of jobs since ridiculously expensive
        public static ConcurrentQueue<DLLExploreOut> memToFree;
        
        // reference for parameter reading
        public static OctreeExploreManager octManager;
        public static MovementManager moveManager;

        public const int clearGroupSize = 8;

        public const int searchGroups = 4;

        public static Barrier clearBarrier;
        
        // store reference to octree
        public static Octree octree;
        /// <summary>
        /// Raw pointer to the unmanaged tree, passed to every native call; it only stays valid
        /// until octree.Dispose.
        /// </summary>
        public unsafe static void* octreePtr;

        // nopoints in holderlist
        public static int numPoints;
                
        // Ordering of vectors for golden spiral
        public static NativeArray<Vector3> rayDirs;

        public static Bounds[] obstacles;

        /// <summary>
        /// Sequential layout keeps the field order matching the struct the native functions return.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct ToFind : IEquatable<ToFind>
        {
            public Vector3 point;
            public int index;

            public bool Equals(ToFind other)
            {
                return point == other.point && index == other.index;
            }
        }

        [DllImport("libOctreeCPP", EntryPoint = "FindClosestUnexploredTiered", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe ToFind FindClosestUnexploredTieredExt(void* octree, Vector3 point, void *unexpPtr, void*limboPtr);
        [DllImport("libOctreeCPP", EntryPoint = "FindClosestUnexplored", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe ToFind FindClosestUnexploredExt(void* octree, Vector3 point, void *unexpPtr, void*limboPtr, float distThresh);
        [DllImport("libOctreeCPP", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe void RayIntersectExplore(Ray r, float dist, int expLayer, void* octreePtr, void* bitDataPtr, void* exPtr, void* uxPtr, void* lPtr);
        [DllImport("libOctreeCPP", EntryPoint = "FreeOutput", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe void FreeMem(void* holder);
        
        // Initiate FlexHolder members
        public static unsafe void Init(int _numPoints, Octree _tree, MovementManager _mov, OctreeExploreManager _octMan)
        {
            // These sets are cast to void* and handed to native code, which reads and writes them
            // directly.
            explored = new NativeIntHashset(isList: true);
            unexplored = new NativeIntHashset(isList: true);
            limbo = new NativeIntHashset(isList: true);
            memToFree = new ConcurrentQueue<DLLExploreOut>();

            octree = _tree;
            octreePtr = _tree.UnmanagedPtr;
            
            moveManager = _mov;
            octManager = _octMan;

            numPoints = _numPoints;
            rayDirs = new NativeArray<Vector3>(
                UniformPointsOnSphere(numPoints), Allocator.Persistent);

            clearBarrier = new Barrier(0);
            disposedValue = false;
        }

        // Fibonacci Lattice based ordering (nonrandom easily repeateble ordering)
        public static Vector3[] UniformPointsOnSphere(float numberOfPoints)
        {
            List<Vector3> points = new List<Vector3>();
            // Golden angle, about 2.39996 rad. With 4 points off is 0.5, so y takes -0.75, -0.25,
            // 0.25 and 0.75, evenly spaced inside (-1, 1).
            float inc = Mathf.PI * (3 - Mathf.Sqrt(5));
            float off = 2 / numberOfPoints;
            float y = 0, r = 0, phi = 0;
            float halfOff = off * 0.5f;
            for (int i = 0; i < numberOfPoints; i++)
            {
                y = (i * off) - 1 + halfOff;
                r = Mathf.Sqrt(1 - y * y);
                phi = i * inc;
                var vec = new Vector3(Mathf.Cos(phi) * r, y, Mathf.Sin(phi) * r);
                // Remove potential doubles
                if(!points.Contains(vec))
                    points.Add(vec.normalized);
            }
            return points.ToArray();
        }
        public static unsafe ToFind FindClosestUnexploredTiered(ref Vector3 point)
        {
            return FindClosestUnexploredTieredExt(octreePtr, point, (void*)unexplored, (void*)limbo);
        }
        public static unsafe ToFind FindClosestUnexplored(ref Vector3 point)
        {
            // 20 is passed to the native search as its distance threshold.
            return FindClosestUnexploredExt(octreePtr, point, (void*)unexplored, (void*)limbo, 20);
        }

        

        public static unsafe void FreeDLLMem(ref DLLExploreOut data)
        {
            // A null holder means nothing is left to free; resetting data to default makes a
            // repeated call a no-op.
            if (data.holderPtr == null)
                return;
            FreeMem(data.holderPtr);
            data = default;

        }

        public static void FreeMemFromQueue()
        {
            DLLExploreOut dOut;
            // Frees at most one queued block per call.
            if(memToFree.TryDequeue(out dOut)) 
                FreeDLLMem(ref dOut);
        }

        // Convert the selected index of the in main memory Octree to bounds (centre and extents)
        // Bounds correspond to bubble of probing rays
        public static bool GetExploredBoundsFromInt(int i, byte maxLayers, ref Vector3 center, ref Vector3 size)
        {
            var thisBounds = octree.octantBounds[i];
            center = thisBounds.center;
            size = thisBounds.size;

            return true;
        }

        public static void GetBoundsFromInt(int i, ref Vector3 center, ref Vector3 size)
        {
            // If the lookup throws, the index is logged and a zero centre and size are returned.
            Bounds thisBounds = default;
            try
            {
                thisBounds = octree.octantBounds[i];
            }
            catch
            {
                Debug.Log(i);
            }
            center = thisBounds.center;
            size = thisBounds.size;

        }

        // Actual exploration
        public static unsafe void RayExplore(ref RaycastData tData, int i)
        {
            // fixed pins the managed bitData array for the length of the native call.
            fixed(TreeBitData* b = octree.bitData)
                RayIntersectExplore(tData.ray, tData.dist, octManager.data.explorationLayer, octreePtr, (void*)b, (void*)explored, (void*)unexplored, (void*)limbo);
        }

        #region IDisposable Support
        private static bool disposedValue = false; // To detect redundant calls

        // Manage dispose masquerade
        public static void Dispose()
        {
            // Init clears this flag, so state built by a later Init can be disposed again.
            if (!disposedValue)
            {
                            
                octree.Dispose();
                rayDirs.Dispose();
                clearBarrier.Dispose();
                
                explored.Dispose();
                unexplored.Dispose();
                limbo.Dispose();
                
                disposedValue = true;
            }
        }
        #endregion
    }
}

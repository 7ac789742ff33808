/*
 * Builds a fixed-size octree over a set of bounds and mirrors it into a native library. The
 * constructor allocates a slot for every octant of a complete tree up to maxLayers and inserts
 * each bound through Add. It then copies the per-octant index lists into unmanaged memory and
 * hands pinned pointers to CopyOctreeToCPP, keeping the returned handle in UnmanagedPtr. Add walks
 * the tree breadth-first with AddIterate, which records the bound in intersecting octants,
 * switches off octants the bound fully covers, and subdivides overflowing leaves. Contains,
 * RayIntersect and RayIntersectList walk the same octant bounds breadth-first to answer point and
 * ray queries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Unity.Jobs;
using Unity.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SpatialPartitioning
{
    public partial class Octree : OctreeBase
    {
        /// <summary>
        /// Native entry point that takes the tree sizes and raw pointers to the octant bounds,
        /// source bounds, per-octant index arrays with their lengths, and the bit data; its return
        /// value is the handle later passed to DeleteOctree.
        /// </summary>
        [DllImport("libOctreeCPP", EntryPoint = "CopyOctreeToCPP")]
        unsafe static extern void* CopyOctreeToCPP(
            int capacity, byte octantCapacity, byte layers,
            void* octantBounds, int boundCapacity, IntPtr containedBoundsArr, IntPtr containedBounds, IntPtr boundLength,
            IntPtr bitDataArr);

        public unsafe Octree(Bounds b, Bounds[] _containedBoundsArr, byte _capacity = 20, byte _maxLayers = 6)
        {

            maxLayers = _maxLayers;
            // Slot count of a complete octree with levels 0 to maxLayers, the sum of 8^k; for
            // maxLayers 6 that is (8^7 - 1) / 7 = 299593.
            int octantCount = ((int)Mathf.Pow(8, maxLayers + 1) - 1) / 7;

            // Only the root is set up here. Every other entry stays a zero byte (inactive, level
            // 0, no children), and AddIterate skips inactive cells, so a child is only filled once
            // its bit data has been made active.
            bitData = new TreeBitData[octantCount];
            bitData[0].CelActive = true;
            bitData[0].CurrentLevel = 0;
            bitData[0].HasChildren = false;
            bitData[0].Explored = false;
            bitData[0].Considered = false;

            octantBounds = new Bounds[octantCount];
            octantBounds[0] = b;
            containedBounds = new int[octantCount][];

            containedBoundArr = _containedBoundsArr;

            octantCapacity = _capacity;

            AddBatch(containedBoundArr);

            // Capacity is octantBounds.Length, so both arrays have one entry per octant; octants
            // never visited keep length 0 and a zero pointer.
            int[] containedBoundsLengths = new int[Capacity];
            toJaggedCPP = new IntPtr[Capacity];
            
            for(int i = 0; i < containedBounds.Length; i++)
            {
                if (containedBounds[i] == null)
                {
                    containedBoundsLengths[i] = 0;
                } else
                {
                    int sizeInts = containedBounds[i].Length;
                    toJaggedCPP[i] = Marshal.AllocHGlobal(sizeInts * 4);
                    Marshal.Copy(containedBounds[i], 0, toJaggedCPP[i], sizeInts);
                    containedBoundsLengths[i] = sizeInts;
                }
            }
            // The nested fixed blocks pin the managed arrays so their addresses stay valid while
            // CopyOctreeToCPP runs; the arrays may move again once the blocks exit.
            fixed (Bounds* octantBounds_p = octantBounds)
            {
                fixed (Bounds * bounds_p = containedBoundArr)
                {
                    fixed (TreeBitData* ptr_c = bitData)
                    {
                        fixed (int* containedBoundsLengths_p = containedBoundsLengths)
                        {
                            fixed(IntPtr* containedBounds_p = toJaggedCPP)
                            {
                                UnmanagedPtr = CopyOctreeToCPP(Capacity, octantCapacity, maxLayers,
                                      octantBounds_p, _containedBoundsArr.Length, (IntPtr)bounds_p,
                                      (IntPtr)containedBounds_p, (IntPtr)containedBoundsLengths_p, (IntPtr)ptr_c);
                            }
                          
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Add takes an index into containedBoundArr, so this inserts indices 0 to bounds.Length -
        /// 1 of that field; the argument only sets the count.
        /// </summary>
        public void AddBatch(Bounds[] bounds)
        {
            for (int i = 0; i < bounds.Length; i++)
            {
                Add(i);
            }
        }
        /// <summary>
        /// Breadth-first insertion: the root is queued first, and AddIterate queues whichever
        /// children it needs visited until the queue empties.
        /// </summary>
        public override void Add(int boundIndex)
        {
            Queue<int> scratchQueue = new Queue<int>();
            scratchQueue.Enqueue(0);
            do
            {
                int index = scratchQueue.Dequeue();
                AddIterate(boundIndex, index, scratchQueue);
            }
            while (scratchQueue.Count > 0);
        }
        
        /// <summary>
        /// Processes one octant for one bound. The octant's list is copied, extended and written
        /// back as a new array, so a visited active octant's entry becomes non-null even when the
        /// bound misses it.
        /// </summary>
        protected void AddIterate(int boundIndex, int index, Queue<int> scratchQueue)
        {
            Bounds b = containedBoundArr[boundIndex];
            Bounds o = octantBounds[index];

            bool intersect = o.Intersects(b);
            var bounds = GetTempBoundList(index);

            if (!IsCelActive(index))
            {
                return;
            }

            // this cell is in super space, early exit
            if (b.Contains(o.min) && b.Contains(o.max))
            {
                // An octant lying wholly inside the bound is switched off and gets no list entry
                // for it; RayIntersect counts an inactive leaf as a hit.
                bitData[index].CelActive = false;
                return;
                
            }

            if (intersect)
            {
                bounds.Add(boundIndex);
            }

            containedBounds[index] = bounds.ToArray();

            // does this node have children
            if (intersect && HasChildren(index))
            {
                IterateChildrenAddToQueue(index, scratchQueue);
            }

            // at active leaf node and intersects
            else if (intersect && !HasChildren(index))
            {
                // does it need to be subdivided
                if (containedBounds[index].Length > octantCapacity && bitData[index].CurrentLevel < maxLayers)
                {
                    // A leaf holding more than octantCapacity bounds below maxLayers splits; with
                    // capacity 20, the 21st bound triggers it. The children are then queued so
                    // this same bound is inserted into them.
                    Subdivide(index);
                    IterateChildrenAddToQueue(index, scratchQueue);
                }
            }
        }

        /// <summary>
        /// Breadth-first pass that splits overflowing leaves without queuing the new children, so
        /// each call deepens a leaf by at most one level. A null list gives a null Length, and null
        /// &gt; octantCapacity is false, so empty octants never split.
        /// </summary>
        public void SubdivideIter()
        {
            Queue<int> scratchQueue = new Queue<int>();
            scratchQueue.Enqueue(0);
            do
            {
                int index = scratchQueue.Dequeue();
                if (HasChildren(index))
                {
                    IterateChildrenAddToQueue(index, scratchQueue);
                }
                else if (bitData[index].CurrentLevel < maxLayers && containedBounds[index]?.Length > octantCapacity)
                {
                    Subdivide(index);
                }
            }
            while (scratchQueue.Count > 0);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        void IterateChildrenAddToQueue(int index, Queue<int> scratchQueue)
        {
            int childIndex = GetChildIndex(index);
            for (int i = 0; i < 8; i++)
            {
                scratchQueue.Enqueue(childIndex + i);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override int[] GetOctantContents(int index)
        {
            return containedBounds[index];
        }

        List <int> GetTempBoundList(int index)
        {
            List<int> output;

            if(containedBounds[index] != null)
            {
                output = new List<int>(containedBounds[index]);
            }
            else
            {
                output = new List<int>();
            }

            return output;
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected void SetChildBounds(Bounds b, Vector3 pos, int childIndex, int childOffset)
        {
            b.center = pos;
            octantBounds[childIndex + childOffset] = b;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected override void CreateOctant(int index)
        {
            AddToOctantBounds(index);
            AddBitData(index);
        }
        /// <summary>
        /// Descends through every octant whose bounds hold the point and returns the last leaf
        /// reached, or -1 when the root does not hold it. A point on a face shared by several
        /// leaves matches all of them, and the last one dequeued wins.
        /// </summary>
        public override int Contains(Vector3 point)
        {
            int index = -1;

            Queue<int> look = new Queue<int>();
            look.Enqueue(0);

            while (look.Count > 0)
            {
                int tryIndex = look.Dequeue();
                Bounds o = octantBounds[tryIndex];
                if (o.Contains(point))
                {
                    if (HasChildren(tryIndex))
                    {
                        int childIndex = GetChildIndex(tryIndex);
                        for (int i = 0; i < 8; i++)
                            look.Enqueue(childIndex + i);
                    }
                    else
                    {
                        index = tryIndex;
                    }
                }
            }

            return index;

        }
        /// <summary>
        /// Returns true at the first leaf the ray reaches within rayDist that is inactive or holds
        /// at least one bound; the distance must be strictly below rayDist.
        /// </summary>
        public bool RayIntersect(Ray ray, float rayDist)
        {
            Queue<int> look = new Queue<int>();
            look.Enqueue(0);

            while (look.Count > 0)
            {
                int tryIndex = look.Dequeue();
                Bounds o = octantBounds[tryIndex];
                
                if (o.IntersectRay(ray, out float distance) && distance < rayDist)
                {
                    if (HasChildren(tryIndex))
                    {
                        int childIndex = GetChildIndex(tryIndex);
                        for (int i = 0; i < 8; i++)
                            look.Enqueue(childIndex + i);
                    }
                    else
                    {
                        if (!IsCelActive(tryIndex) || containedBounds[tryIndex]?.Length > 0)
                            return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Collects every leaf the ray reaches within rayDist in breadth-first order, whether or
        /// not the leaf holds bounds or is active.
        /// </summary>
        public List<int> RayIntersectList(Ray ray, float rayDist)
        {
            List<int> hits = new List<int>();

            Queue<int> look = new Queue<int>();
            look.Enqueue(0);

            while (look.Count > 0)
            {
                int tryIndex = look.Dequeue();
                Bounds o = octantBounds[tryIndex];
                
                if (o.IntersectRay(ray, out float distance) && distance < rayDist)
                {
                    if (HasChildren(tryIndex))
                    {
                        int childIndex = GetChildIndex(tryIndex);
                        for (int i = 0; i < 8; i++)
                            look.Enqueue(childIndex + i);
                    }
                    else
                    {
                        hits.Add(tryIndex);
                    }
                }
            }

            return hits;
        }


    }
}

using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Pathfinding;
using UnityEngine;

namespace FlexibleNativeTypes
{
    /// <summary>
    /// A set of positions shared by copies; Add answers false when the position is already in it.
    /// </summary>
    public struct NativeVec3Hashset : IDisposable
    {
        readonly HashSet<Vector3> set;

        /// <summary>
        /// Only this constructor creates the set; a default instance has none, so Add or Contains
        /// on it throws.
        /// </summary>
        public NativeVec3Hashset(bool allocate)
        {
            set = new HashSet<Vector3>();
        }

        public bool Add(Vector3 item) => set.Add(item);
        public bool Contains(Vector3 item) => set.Contains(item);
        /// <summary>
        /// Copies share one set, so disposing any copy empties it for all of them.
        /// </summary>
        public void Dispose() => set.Clear();
    }

    /// <summary>
    /// A set of ints in unmanaged memory that libOctreeCPP reads and grows in place: the pointer it converts to
    /// points at a header { int* items; int count; int capacity; }, the items allocated with malloc/realloc.
    /// It is kept as a list (isList), the only layout the native side knows.
    /// </summary>
    public unsafe struct NativeIntHashset : IDisposable
    {
        [StructLayout(LayoutKind.Sequential)]
        struct Header
        {
            public int* items;
            public int count;
            public int capacity;
        }

        readonly Header* header;

        public NativeIntHashset(bool isList)
        {
            // Zeroed, the header is an empty list: items null, count 0 and capacity 0, which
            // native code can grow from.
            header = (Header*)NativeMemory.AllocZeroed((nuint)sizeof(Header));
        }

        public int Count => header->count;

        public bool Contains(int item)
        {
            for (int i = 0; i < header->count; i++)
                if (header->items[i] == item) return true;
            return false;
        }

        public void CopyTo(int[] array, int arrayIndex)
        {
            // Stops at the end of the array, so a short array silently receives only the first
            // items.
            for (int i = 0; i < header->count && arrayIndex + i < array.Length; i++)
                array[arrayIndex + i] = header->items[i];
        }

        public void Dispose()
        {
            // Items first, since their pointer is read from the header. Copies share the header,
            // so dispose one copy only, once.
            NativeMemory.Free(header->items);
            NativeMemory.Free(header);
        }

        public static explicit operator void*(NativeIntHashset set) => set.header;
    }

    /// <summary>
    /// The open set of a jump point search: node indices ordered by their fScore in the JPSNodeSoA, lowest first.
    /// </summary>
    public struct NativeNodeHeap
    {
        readonly PriorityQueue<int, float> queue;
        readonly NativeList<float> fScores;

        public NativeNodeHeap(JPSNodeSoA nodes)
        {
            queue = new PriorityQueue<int, float>();
            fScores = nodes.fScores;
        }

        /// <summary>
        /// The fScore is read at push; a later change leaves the queued priority as it was.
        /// </summary>
        public void Push(int node) => queue.Enqueue(node, fScores[node]);

        // -1 when the open set is empty
        public int Pop() => queue.TryDequeue(out int node, out _) ? node : -1;
    }

    /// <summary>
    /// A counter shared by copies.
    /// </summary>
    public struct NativeSemaphore
    {
        /// <summary>
        /// An array, so copies of the struct share one counter.
        /// </summary>
        readonly int[] count;

        public NativeSemaphore(int initialCount)
        {
            count = new[] { initialCount };
        }

        public void Clear() => count[0] = 0;

        public void Dispose() { }
    }

    public static class UnsafeUtility2
    {
    }
}

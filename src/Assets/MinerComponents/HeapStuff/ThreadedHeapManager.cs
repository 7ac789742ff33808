/*
 * Spreads integer items over several IntHeap instances, each guarded by its own
 * ReaderWriterLockSlim at the same index, so threads pushing at once can land on different heaps
 * instead of queuing on one. Push claims the first heap whose write lock is free. TotalCount,
 * GetTop and Pop visit the heaps one at a time under read locks and combine their tops. A pop then
 * takes the write lock of the chosen heap only. Since no lock covers all heaps at once, these
 * results reflect each heap at the moment it was visited. Throughout, -1 is the no-value marker,
 * so a stored -1 reads like an empty heap.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace HeapStuff
{
    public class ThreadedHeapManager
    {
        IntHeap[] heaps;
        ReaderWriterLockSlim[] locks;
        ReaderWriterLockSlim totalLock;
        int count;
        /// <summary>
        /// Picks whether Pop and GetTop look for the smallest or the largest top across heaps.
        /// </summary>
        HeapDir dir;
        public ThreadedHeapManager(int concurrencySize, HeapDir _dir, IComparer<int> comparer)
        {
            count = concurrencySize;
            dir = _dir;

            heaps = new IntHeap[count];
            locks = new ReaderWriterLockSlim[count];
            for (int i = 0; i < count; i++)
            {
                heaps[i] = new IntHeap(dir, 1, comparer);
                locks[i] = new ReaderWriterLockSlim();
            }

            totalLock = new ReaderWriterLockSlim();
        }
        public ThreadedHeapManager(int concurrencySize, HeapDir _dir) : this(concurrencySize, _dir, new DefaultComparer<int>()) { }
        public ThreadedHeapManager(int concurrencySize) : this(concurrencySize, HeapDir.Min, new DefaultComparer<int>()) { }
        /// <summary>
        /// Adds up heap sizes one read lock at a time, so pushes or pops on heaps already counted
        /// are not reflected in the total.
        /// </summary>
        public int TotalCount
        {
            get
            {
                int result = 0;
                for (int i = 0; i < count; i++)
                {
                    locks[i].EnterReadLock();

                    try
                    {
                        result += heaps[i].Count;
                    }
                    finally { locks[i].ExitReadLock(); }
                }
                return result;
            }
        }

        public void Push(int item)
        {
            // Tries heaps in index order without waiting, except on the last heap, which waits for
            // its lock, so the item is stored unless the constructor was given zero heaps. Example
            // with three heaps: heap 0 is being written, heap 1 is free, so the item goes to heap
            // 1 and the loop stops.
            for (int i = 0; i < count; i++)
            {
                // a heap another thread is writing is passed over, but for the last one
                if (!locks[i].TryEnterWriteLock(i < count - 1 ? 0 : -1))
                    continue;

                bool success = false;

                try
                {
                    heaps[i].Push(item);
                    success = true;
                }
                finally { locks[i].ExitWriteLock(); }

                if (success)
                    break;
            }
        }

        public bool Pop(out int result)
        {
            bool success = true;
            if (dir == HeapDir.Max)
                success = PopMax(out result);
            else
                success = PopMin(out result);
            return success;
        }
        public void Clear()
        {
            for (int i = 0; i < count; i++)
            {
                locks[i].EnterWriteLock();

                try
                {
                    heaps[i].Clear();
                }
                finally { locks[i].ExitWriteLock(); }
            }
        }

        /// <summary>
        /// Folds the heap tops into one minimum, ignoring -1 tops. Example: tops 7, -1, 3 give 7,
        /// then 7 again, then Mathf.Min(7, 3) = 3. A leading -1 is replaced by the next top.
        /// </summary>
        bool GetMin(out int result)
        {
            result = -1;

            for (int i = 0; i < count; i++)
            {
                locks[i].EnterReadLock();

                try
                {
                    int v = heaps[i].TopOrDefault;
                    if (result == -1)
                        result = v;
                    else if (v != -1)
                        result = Mathf.Min(result, v);
                }
                finally { locks[i].ExitReadLock(); }
            }

            return result != -1;
        }
        bool GetMax(out int result)
        {
            result = -1;

            for (int i = 0; i < count; i++)
            {
                locks[i].EnterReadLock();

                try
                {
                    int v = heaps[i].TopOrDefault;
                    if (result == -1)
                        result = v;
                    else if (v != -1)
                        result = Mathf.Max(result, v);
                }
                finally { locks[i].ExitReadLock(); }
            }

            return result != -1;
        }

        public bool GetTop(out int result)
        {
            bool success;
            if (dir == HeapDir.Min)
                success = GetMin(out result);
            else
                success = GetMax(out result);
            return success;
        }
        /// <summary>
        /// Runs in two phases: it scans the tops under read locks to find the heap with the largest
        /// value, then write-locks only that heap and pops it. Another thread may change that heap
        /// between the phases, so the returned value is whatever the heap yields at pop time.
        /// </summary>
        bool PopMax(out int result)
        {
            result = -1;
            int index = -1;
            for (int i = 0; i < count; i++)
            {
                locks[i].EnterReadLock();

                try
                {
                    int v = heaps[i].TopOrDefault;
                    if (result == -1)
                    {
                        result = v;
                        index = i;
                    }
                    else if (v != -1 && v > result)
                    {
                        result = v;
                        index = i;
                    }
                }
                finally { locks[i].ExitReadLock(); }
            }

            // Index -1 means the scan found no heap at all, which happens only with zero heaps.
            if (index != -1)
            {
                var l = locks[index];
                l.EnterWriteLock();

                try
                {
                    result = heaps[index].Pop();
                }
                finally { l.ExitWriteLock(); }
            }

            return result != -1 && index != -1;
        }
        /// <summary>
        /// Mirrors PopMax with a strict less-than test, so on equal tops the lowest heap index
        /// wins.
        /// </summary>
        bool PopMin(out int result)
        {
            result = -1;
            int index = -1;
            for (int i = 0; i < count; i++)
            {
                locks[i].EnterReadLock();

                try
                {
                    int v = heaps[i].TopOrDefault;
                    if (result == -1)
                    {
                        result = v;
                        index = i;
                    }
                    else if (v != -1 && v < result)
                    {
                        result = v;
                        index = i;
                    }
                }
                finally { locks[i].ExitReadLock(); }
            }

            if (index != -1)
            {
                var l = locks[index];
                l.EnterWriteLock();

                try
                {
                    result = heaps[index].Pop();
                }
                finally { l.ExitWriteLock(); }
            }

            return result != -1 && index != -1;
        }
    }
}

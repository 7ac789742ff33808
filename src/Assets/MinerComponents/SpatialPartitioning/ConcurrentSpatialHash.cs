/*
 * V3Hash compares Vector3 values exactly but hashes them after snapping each component to a grid
 * of step 1/scale. ConcurrentSpatialHash spreads items over a fixed number of HashSet buckets,
 * each with its own lock. It picks a bucket by remixing the item's hash and taking it modulo the
 * bucket count. Insert, remove and lookup lock only the one bucket the key maps to. Count and
 * enumeration read the buckets without taking any locks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine;


namespace SpatialPartitioning
{
    public class V3Hash : IEqualityComparer<Vector3>
    {
        public float scale;
        public V3Hash(float _scale)
        {
            scale = _scale;
        }

        /// <summary>
        /// Vectors that are exactly equal snap to the same cell and so get the same hash. Two
        /// different vectors in one cell share a hash but still compare unequal.
        /// </summary>
        public bool Equals(Vector3 x, Vector3 y)
        {
            return x.x == y.x && x.y == y.y && x.z == y.z;
        }
        /// <summary>
        /// Example with scale 2: (0.3, 1.26, -0.8) becomes (0.6, 2.52, -1.6), rounds to (1, 3, -2),
        /// and divides back to (0.5, 1.5, -1).
        /// </summary>
        public Vector3 GenCompPos(Vector3 v)
        {

            v *= scale;
            v.x = Mathf.Round(v.x);
            v.y = Mathf.Round(v.y);
            v.z = Mathf.Round(v.z);
            v /= scale;
            return v;
        }

        /// <summary>
        /// Hashes the snapped components, so the hash depends only on the cell a vector falls in.
        /// </summary>
        public int GetHashCode(Vector3 obj)
        {
            obj = GenCompPos(obj);

            //FNV-1 hash func (32bit)
            const int p = 16777619;
            int hash = unchecked((int)2166136261);//Offset basis

            hash = unchecked(hash * p) ^ obj.x.GetHashCode();
            hash = unchecked(hash * p) ^ obj.y.GetHashCode();
            hash = unchecked(hash * p) ^ obj.z.GetHashCode();
            return hash;
        }
        
    }
    public class ConcurrentSpatialHash<T> : IEnumerable<T>
    {

        int numBuckets;
        HashSet<T>[] buckets;
        ReaderWriterLockSlim[] locks;

        IEqualityComparer<T> comparator;

        float scale, scaleRecip;

        /// <summary>
        /// With the default of one bucket, every item shares a single lock. A bucket count of 0
        /// makes GetBucketHash divide by zero on first use.
        /// </summary>
        public ConcurrentSpatialHash(IEqualityComparer<T> _comparator, int _numBuckets = 1)
        {
            numBuckets = _numBuckets;
            buckets = new HashSet<T>[numBuckets];
            comparator = _comparator;

            locks = new ReaderWriterLockSlim[numBuckets];
            for(int i = 0; i < numBuckets; i++)
            {
                buckets[i] = new HashSet<T>(comparator);
                locks[i] = new ReaderWriterLockSlim();
            }
        }
        /// <summary>
        /// Sums bucket sizes without locks, so the total is exact only while no writer is active.
        /// </summary>
        public int Count
        {
            get
            {
                int result = 0;
                foreach (var bucket in buckets)
                    result += bucket.Count;
                return result;
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        uint UIntHash(uint x)
        {
            x = ((x >> 16) ^ x) * 0x45d9f3b;
            x = ((x >> 16) ^ x) * 0x45d9f3b;
            x = (x >> 16) ^ x;

            return x;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        int GetBucketHash(T v)
        {
            // Casting a negative hash code to uint keeps its bits as a large unsigned value, so
            // the modulo lands in 0..numBuckets-1.
            uint result = UIntHash((uint)v.GetHashCode());
            result %= (uint)(numBuckets);

            if (result < 0)
                result += (uint)numBuckets;


            return (int)result;
        }
        /// <summary>
        /// Returns false both for an absent key and for an exception raised inside the try.
        /// </summary>
        public bool TryContains(T key)
        {
            bool success = true;
            var hash = GetBucketHash(key);
            try
            {
                locks[hash].EnterReadLock();
                success = buckets[hash].Contains(key);
            }
            catch { success = false; }
            finally { locks[hash].ExitReadLock(); }

            return success;
        }
        /// <summary>
        /// True only means no exception was raised. Removing a key that is not present also returns
        /// true.
        /// </summary>
        public bool TryRemove(T key)
        {
            bool success = true;
            var hash = GetBucketHash(key);
            locks[hash].EnterWriteLock();
            try
            {
                buckets[hash].Remove(key);
            }
            catch { success = false; }
            finally { locks[hash].ExitWriteLock(); }
            

            return success;
        }
        /// <summary>
        /// Adding a key the bucket's comparer already holds leaves the set unchanged and still
        /// returns true.
        /// </summary>
        public bool TryInsert(T key)
        {
            bool success = true;
            var hash = GetBucketHash(key);
            locks[hash].EnterWriteLock();
            try
            {
                buckets[hash].Add(key);
            }
            catch { success = false; }
            finally { locks[hash].ExitWriteLock(); }


            return success;
        }

        /// <summary>
        /// Locks and clears each bucket in turn. A failure in one bucket is logged and does not
        /// stop the rest.
        /// </summary>
        public void Clear()
        {
            for (int i = 0; i < numBuckets; i++)
            {
                locks[i].EnterWriteLock();
                try
                {
                    buckets[i].Clear();
                }
                catch { Debug.LogError("Bad stuff happened"); }
                finally { locks[i].ExitWriteLock(); }
            }
        }

        /// <summary>
        /// Walks the live HashSets with no lock held. A write to a bucket during enumeration makes
        /// the HashSet enumerator throw.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            foreach (var bucket in buckets)
                foreach (var value in bucket)
                    yield return value;
            yield break;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }


}

/*
 * Keeps per-entity movement state in shared static native lists, where index i in every list, in
 * xforms and in entities refers to the same entity. Init must run first: it allocates the lists
 * and seeds positions from the transforms. The inlined getters and setters then read and write by
 * index, SyncPosRot copies positions and rotations into managed arrays under a lock, and Dispose
 * frees the native memory once.
 */
using System.Runtime.CompilerServices;
using UnityEngine;
using Unity.Collections;
using UnityEngine.Jobs;
using FlexibleNativeTypes;

namespace JobMovement
{
    public static class MovementUtility
    {
        public static Vector3[] stdArrayPosData;
        public static Quaternion[] stdArrayRotData;

        /// <summary>
        /// Serialises the replacement of stdArrayPosData and stdArrayRotData in Init and
        /// SyncPosRot.
        /// </summary>
        private static object lockStdArrays = new object ();

        /// <summary>
        /// Cleared by Init and set by Dispose, so a second Dispose call returns early instead of
        /// freeing the lists again.
        /// </summary>
        public static bool disposed = false;

        public static NativeList<WaitData> waitData;
        public static NativeList<int> iterators;
        public static NativeList<Quaternion> rotData;
        public static NativeList<Vector3> posData;
        public static NativeList<Vector3> velData;
        public static NativeList<Vector3> accData;
        public static TransformAccessArray xforms;
        public static NativeList<NativeList<Vector3>> paths;

        public static BaseMovement[] entities;

        #region Getters and Setters
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void SetPos(int i, Vector3 pos)
        {
            posData[i] = pos;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector3 GetPos(int i)
        {
            return posData[i];
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void SetAcc(int i, Vector3 acc)
        {
            accData[i] = acc;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector3 GetAcc(int i)
        {
            return accData[i];
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void SetVel(int i, Vector3 vel)
        {
            velData[i] = vel;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector3 GetVel(int i)
        {
            return velData[i];
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ResetIterator(int i)
        {
            iterators[i] = 0;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool GetisMoving(int i)
        {
            return waitData[i].Moving;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void SetIsMoving(int i, bool state)
        {
            // The element is read into a local, its flag is changed, and the whole value is
            // written back to slot i.
            WaitData wd = waitData[i];
            wd.Moving = state;
            waitData[i] = wd;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool GetisWaiting(int i)
        {
            return waitData[i].Waiting;
        }

        //Not inline
        public static void SetisWaiting(int i, bool state)
        {
            WaitData wd = waitData[i];
            wd.Waiting = state;
            waitData[i] = wd;
        }
        #endregion
        public static void Init(BaseMovement[] _entities)
        {
            entities = _entities;
            int count = entities.Length;
            disposed = false;

            // Each list is created with a capacity equal to the entity count, one slot per entity.
            rotData = new NativeList<Quaternion>(count, Allocator.Persistent);
            posData = new NativeList<Vector3>(count, Allocator.Persistent);
            accData = new NativeList<Vector3>(count, Allocator.Persistent);
            velData = new NativeList<Vector3>(count, Allocator.Persistent);
            iterators = new NativeList<int>(count, Allocator.Persistent);
            waitData = new NativeList<WaitData>(count, Allocator.Persistent);
            paths = new NativeList<NativeList<Vector3>>(count, Allocator.Persistent);

            Transform[] transforms = new Transform[count];

            for (int i = 0; i < count; i++)
            {
                transforms[i] = entities[i].transform;
                // Every entity gets its own empty path list, owned by paths and freed in Dispose.
                paths.Add(new NativeList<Vector3>(0, Allocator.Persistent));
                iterators[i] = 0;
                // Positions start at each transform's world position, with velocity and
                // acceleration at zero.
                posData[i] = transforms[i].position;
                velData[i] = Vector3.zero;
                accData[i] = Vector3.zero;
            }

            xforms = new TransformAccessArray(transforms);

            lock (lockStdArrays)
            {
                // The managed arrays are sized from the list capacities here and replaced on each
                // SyncPosRot.
                stdArrayPosData = new Vector3[posData.Capacity];
                stdArrayRotData = new Quaternion[rotData.Capacity];
            }
        }

        public static void SyncPosRot()
        {
            lock (lockStdArrays)
            {
                // Both arrays are replaced inside one lock, so the pair is swapped together.
                stdArrayPosData = posData.ToArray();
                stdArrayRotData = rotData.ToArray();
            }
        }

        public static void Dispose()
        {
            if (disposed == true)
                return;

            disposed = true;
            rotData.Dispose();
            posData.Dispose();
            velData.Dispose();
            accData.Dispose();
            iterators.Dispose();
            waitData.Dispose();
            xforms.Dispose();
            // Each inner path list is disposed before the outer list that holds them.
            foreach (var path in paths)
                path.Dispose();
            paths.Dispose();
        }
    }
}

/*
 * A mover that follows a path of points through per-mover state kept in MovementUtility under its
 * movementID. PathTrigger copies a finished path into the native path list, registers it, resets
 * the iterator to 0 and clears the waiting flag. FirstJobCycle and SecondJobCycle each schedule a
 * single job on the given dependency and return its handle for chaining. The first,
 * PathIterJobSingle, works on the iterator and wait data. The second, PathMovementJobSingle,
 * writes acceleration data. A child LineRenderer shows the part of the path not yet reached.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;
using FlexibleNativeTypes;

namespace JobMovement
{
    [RequireComponent(typeof(JPSComponent))]
	[RequireComponent(typeof(AgentIdComponent))]
	public class PathMovement : BaseMovement, ICustomEntityBase, IDisposable
	{
        private JPSComponent JPS;

        /// <summary>
        /// Never allocated in this class, yet PathTrigger clears it and both jobs read it, so it
        /// has to exist before either runs.
        /// </summary>
        public NativeList<Vector3> path;
        WaitForEndOfFrame endFrame;
        public PathMovementDataSO pathData;
        public MovementUserSettingsSO moveData;
        public static List<PathMovement> entities;
        LineRenderer lr;
        float waitCount;


        public int targetID;
		/// <summary>
		/// The movementID under which both jobs read and write this mover's entries in the shared
		/// MovementUtility arrays.
		/// </summary>
		public int CompID => movementID;
        public bool disposed = false;

        public float pathTimeout => pathData.pathTimeout;


        NativeArray<SpatialPartitioning.OctreeUtility.ToFind> resultArr;
        /// <summary>
        /// These flags live in MovementUtility, not on the component, so jobs and other code see
        /// the same values.
        /// </summary>
        public bool IsMoving { [MethodImpl(MethodImplOptions.AggressiveInlining)] get => MovementUtility.GetisMoving(movementID); set => MovementUtility.SetIsMoving(movementID, value); }
        public bool IsWaiting { [MethodImpl(MethodImplOptions.AggressiveInlining)] get => MovementUtility.GetisWaiting(movementID); [MethodImpl(MethodImplOptions.AggressiveInlining)] set => MovementUtility.SetisWaiting(movementID, value); }
        private void Awake()
        {
            endFrame = new WaitForEndOfFrame();
        }
        protected override void Start()
        {
            base.Start();
            lr = GetComponentInChildren<LineRenderer>(); 
            JPS = GetComponent<JPSComponent>();

        }

        /// <summary>
        /// Draws from the current position through the points still ahead. Example: with five
        /// points and iterator 2, the line gets the position plus path[2], path[3] and path[4], so
        /// four points.
        /// </summary>
        public void UpdateRenderPath()
        {
            var i = MovementUtility.iterators[movementID];

            List<Vector3> _path = new List<Vector3>();
            _path.Add(transform.position);
            for (; i < path.Count; i++)
                _path.Add(path[i]);

            lr.positionCount = _path.Count;
            lr.SetPositions(_path.ToArray());
        }

        public void ClearLR()
        {
            lr.positionCount = 0;
        }

        /// <summary>
        /// Only clears the waiting flag. The previous path and iterator are left as they were.
        /// </summary>
        public void NoPathTrigger()
        {
            Debug.Log("No path found", gameObject);
            IsWaiting = false;
        }

        /// <summary>
        /// The iterator is reset only after the new points are in place. An empty path still resets
        /// it, but the line renderer keeps its old line.
        /// </summary>
        public void PathTrigger(List<Vector3> _path)
        {
            path.Clear();
            foreach (var node in _path)
                path.Add(node);
            IsWaiting = false;
            MovementUtility.paths[movementID] = path;//Setting the container.
            MovementUtility.iterators[movementID] = 0;//set iterator count to 0
            if(path.Count > 0)
                UpdateRenderPath();
        }

        public JobHandle FirstJobCycle(JobHandle dependency)
        {
            PathIterJobSingle pathIterJobSingle = new PathIterJobSingle()
            {
                targetID = targetID, id = CompID,
                distThreshold = pathData.pointDistThreshold,
                path = path,
                waitDataArr = MovementUtility.waitData, iterators = MovementUtility.iterators,
                posData = MovementUtility.posData
            };
            return pathIterJobSingle.Schedule(dependency);
        }

        public JobHandle SecondJobCycle(JobHandle dependency)
        {
            PathMovementJobSingle pathMovementJobSingle = new PathMovementJobSingle()
            {
                id = CompID,
                accSpeed = moveData.accSpeed,
                path = path,
                accData = MovementUtility.accData,
                waitData = MovementUtility.waitData,
                posData = MovementUtility.posData,
                iterators = MovementUtility.iterators
            };
            return pathMovementJobSingle.Schedule(dependency);
        }


        #region Memory
        /// <summary>
        /// Only sets the flag, so repeated calls from Destroy or OnDestroy do nothing more.
        /// </summary>
        public void Dispose()
        {
            if (disposed)
                return;

            
            disposed = true;
        }
        public void Destroy()
        {
            Dispose();
        }
        public void OnDestroy()
        {
            Destroy();
        }
        #endregion
    }
}

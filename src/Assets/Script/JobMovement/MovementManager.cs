/*
 * A singleton MonoBehaviour that drives the movement jobs. Awake collects every BaseMovement in
 * the scene, sorts them by ascending movementID and passes them to MovementUtility.Init. On
 * SecondCycle it schedules DataUpdateJob after both PathFinderManager.findPointHandle and the
 * previous finalHandle, chains PositionUpdateJob after it, and completes the chain before
 * returning. finalHandle is static and shared, and Destroy completes it before
 * MovementUtility.Dispose frees the data the jobs use.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Unity.Jobs;
using UnityEngine;
using UnityEngine.Jobs;
using Debug = UnityEngine.Debug;

namespace JobMovement
{
    public class MovementManager : MonoBehaviour, IBaseManager
    {
        public float Priority => data.Priority;
        public MovementUserSettingsSO data;
        BaseMovement[] components;
        public const float DRAG_COEF = 0.06f;
        int numMovers;

        public static JobHandle finalHandle;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        static MovementManager instance;
        static bool destroyed;
        public static MovementManager Instance { [MethodImpl(MethodImplOptions.AggressiveInlining)] get => instance; [MethodImpl(MethodImplOptions.AggressiveInlining)] private set => instance = value; }

        private void Awake()
        {
            // The destroyed flag lets a new manager take over after the previous instance's
            // OnDestroy has run.
            if (Instance == null || destroyed)
            {
                Instance = this;
                destroyed = false;
            }
            else
            {
                // a second manager stays out of the cycle; the first one owns the movement data
                enabled = false;
                return;
            }

            components = FindObjectsOfType<BaseMovement>();
            Array.Sort(components, (x, y) =>
            {
                return x.movementID.CompareTo(y.movementID);
            });

            MovementUtility.Init(components);
        }

        private void Start()
        {
            // The mover count is fixed here, so movers created after Start are not covered by the
            // jobs.
            numMovers = components.Length;
        }

        #region Jobs + Burst

        void JobCycle()
        {
            DataUpdateJob dataUpdateJob =
                    new DataUpdateJob 
                    {
                        deltaTime = Time.deltaTime,
                        maxSpeed = data.maxSpeed, accSpeed = data.accSpeed,
                        posData = MovementUtility.posData, velData = MovementUtility.velData, accData = MovementUtility.accData,
                        rotData = MovementUtility.rotData
                    };

            PositionUpdateJob positionUpdateJob =
                    new PositionUpdateJob
                    {
                        rotData = MovementUtility.rotData, posData = MovementUtility.posData
                    };

            JobHandle dataUpdateJobHandle =
                    dataUpdateJob.Schedule(numMovers, 1, JobHandle.CombineDependencies(PathFinderManager.findPointHandle, finalHandle));

            finalHandle =
                    positionUpdateJob.Schedule(MovementUtility.xforms, dataUpdateJobHandle);
            // Completing here means the MovementUtility data and transforms are final when
            // SecondCycle returns.
            finalHandle.Complete();
        }
        #endregion

#region API
        
        public void FirstCycle() { }
        public void SecondCycle() { JobCycle(); }

        public void SyncedWorkPre()
        {
            finalHandle.Complete();
        }

        public void SyncedWorkPost()
        {
        }
#endregion

        #region Memory
        private void OnDestroy()
        {
            // Only the active instance releases the shared data, and only once, because destroyed
            // is set right after.
            if (destroyed || Instance != this)
                return;
            Destroy();
            destroyed = true;
        }
        public void Disable()
        {
            Destroy();
        }
        public void Destroy()
        {
            finalHandle.Complete();
            MovementUtility.Dispose();
        }


        #endregion

    }
}

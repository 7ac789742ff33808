/*
 * Singleton manager for pathfinding agents. On Awake it claims the instance and builds a
 * persistent array of 32 points from OctreeUtility.UniformPointsOnSphere. On Start it collects
 * every JPSComponent in the scene and marks each agent's path as visible. On teardown it disposes
 * those components and the point array. The static destroyed flag lets a later manager take over
 * the singleton after the previous one was torn down.
 */
using System.Runtime.CompilerServices;
using JobMovement;
using JetBrains.Annotations;
using SpatialPartitioning;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;
using UnityEngine;
using FlexibleNativeTypes;
using UnityEngine.Profiling;
using static FlexibleNativeTypes.UnsafeUtility2;
using Collider = UnityEngine.Collider;
using OctreePointF = SpatialPartitioning.OctreePointF;

namespace Pathfinding {
	public class JPSComponentManager : MonoBehaviour, IBaseManager {
		public JPSDataSO data;
		[SerializeField] private static JPSComponentManager instance = default;
		private const float goldenRatio = 1.618034f;
		public NativeArray<Vector3> castDir;
		public static JPSComponent[] components;
		private MovementManager movManager;
		private int numComponents;
		private int arrSize;

		private static bool destroyed;

		public float Priority => data.priority;

		//Sets singleton of manager
		public static JPSComponentManager Instance {
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get => instance;
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			private set => instance = value;
		}

		private void Awake() {
			// A duplicate manager returns here without allocating, so only the live instance owns
			// castDir.
			if (Instance == null || destroyed) {
				Instance = this;
				destroyed = false;
			}
			else return;

			var dirs = SpatialPartitioning.OctreeUtility.UniformPointsOnSphere(32);
			// A persistent allocation survives across frames and is released only in Destroy.
			castDir = new NativeArray<Vector3>(dirs, Allocator.Persistent);
		}

		// Start is called before the first frame update
		void Start() {
			Debug.Log("JPSManager Start");
			components = FindObjectsOfType<JPSComponent>();
			movManager = MovementManager.Instance;
			arrSize = numComponents * castDir.Length;

			// Holds one flag per found component, in the same order as components.
			data.agentViewPath = new bool[components.Length];
			data.viewAllAgentPaths = true;
			for (var i = 0; i < components.Length; i++) {
				data.agentViewPath[i] = true;
			}
		}

		public void SyncedWorkPre() {

		}

		public void FirstCycle() {
		}

		public void SyncedWorkPost() {
		}

		public void SecondCycle() {

		}

		public void ToggleAgentViewPath(bool val) {
			// Enables or disables each agent's line renderer, then sets every per-agent flag and
			// the global flag to the same value.
			foreach (var item in components) {
				item.lr.enabled = val;
			}

			for (var j = 0; j < data.agentViewPath.Length; j++) {
				data.agentViewPath[j] = val;
			}
			data.viewAllAgentPaths = val;
		}

		void OnDestroy() {
			Destroy();
		}

		public void Disable() {
			Destroy();
		}

		public void Destroy() {
			// Runs at most once per instance, since OnDestroy and Disable both lead here. A
			// manager that is not the instance skips disposal of the shared static components.
			if (destroyed || Instance != this) return;
			destroyed = true;
			foreach (var item in components) {
				item.Dispose();
			}
			castDir.Dispose();
		}
	}
}

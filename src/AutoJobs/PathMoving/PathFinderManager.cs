/*
 * Jobs that walk agents along waypoint paths, plus a singleton manager that collects PathMovement
 * components and destroys them on teardown. The iterator jobs compare the squared distance to the
 * current waypoint with distThreshold and advance the agent's index on arrival. They flag the
 * agent as not moving once the path runs out. The movement jobs then read that index and flag to
 * set acceleration toward the current waypoint, or zero when the agent is not moving. Agent state
 * lives in arrays indexed by agent id, while the parallel jobs run over a list of active ids.
 */
using FlexibleNativeTypes;
using HeapStuff;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;
using UnityEngine;

namespace JobMovement {
	internal struct PathIterJobSingle : IJob {
		public NativeList<Vector3> path;
		[ReadOnly] public NativeList<Vector3> posData;
		public NativeList<WaitData> waitDataArr;
		public NativeList<int> iterators;

		public int id;
		public int targetID;
		public float distThreshold;

		public void Execute() {
			var pathLen = path.Count;
			var iter = iterators[id];
			var waitData = waitDataArr[id];

			// An empty path or an index already at the end stops the agent. This check also keeps
			// path[iter] in range below.
			if (pathLen == 0 || iter == pathLen) {
				waitData.Moving = false;
				waitDataArr[id] = waitData;
				return;
			}

			Vector3 point = path[iter];

			waitData.Moving = true;
			Vector3 posNow = posData[id];
			// Squared distance, so distThreshold is in squared units. A threshold of 4 accepts
			// points within 2 units.
			float dist = Vector3.SqrMagnitude(posNow - point);
			if (dist < distThreshold && iter <= pathLen) {
				if (iter < pathLen) {
					// Advancing to pathLen ends the walk, and the next run takes the early return
					// above.
					iter++;
				}
				else {
					waitData.Moving = false;
				}
			}

			iterators[id] = iter;
			waitDataArr[id] = waitData;
		}
	}

	internal struct PathIterJob : IJobParallelFor {
		public NativeList<NativeList<Vector3>> paths;
		public NativeList<int> activeID;
		public NativeList<int> targetIDs;
		[ReadOnly] public NativeArray<Vector3> posData;
		public NativeArray<WaitData> waitDataArr;
		public NativeArray<int> iterators;

		public float distThreshold;

		public void Execute(int index) {
			// index selects an active agent, and id then addresses the per-agent arrays. targetIDs
			// is read by index, not by id.
			var id = activeID[index];
			var path = paths[id];
			var targetID = targetIDs[index];
			var pathLen = path.Count;
			var iter = iterators[id];
			var waitData = waitDataArr[id];
			// Waiting agents are skipped without writing anything back.
			if (waitData.Waiting) return;

			if (pathLen == 0 || iter == pathLen) {
				waitData.Moving = false;
				waitDataArr[id] = waitData;
				return;
			}

			Vector3 point = path[iter];

			waitData.Moving = true;
			waitData.Waiting = false;
			Vector3 posNow = posData[id];
			float dist = Vector3.SqrMagnitude(posNow - point);
			// If the target id is not in OctreeUtility.limbo, the index jumps to the end of the
			// path and the agent stops.
			if (!SpatialPartitioning.OctreeUtility.limbo.Contains(targetID))
			{
				iter = path.Count;
				waitData.Moving = false;
			}
			else if (dist < distThreshold && iter <= pathLen) {
				if (iter < pathLen) {
					iter++;
				}
				else {
					waitData.Moving = false;
				}
			}

			iterators[id] = iter;
			waitDataArr[id] = waitData;
		}
	}
	
	internal struct PathMovementJob : IJobParallelFor {
		public NativeArray<Vector3> accData;
		[ReadOnly] public NativeList<NativeList<Vector3>> paths;
		[ReadOnly] public NativeArray<Vector3> posData;
		[ReadOnly] public NativeArray<WaitData> waitData;
		[ReadOnly] public NativeArray<int> iterators;

		public NativeList<int> activeIDs;
		public float accSpeed;

		public void Execute(int index) {
			var id = activeIDs[index];
			var path = paths[id];
			var iterData = waitData[id];
			// Agents that are not moving or are waiting get zero acceleration.
			if (!iterData.Moving || iterData.Waiting) {
				accData[id] = Vector3.zero;
				return;
			}

			var acc = accData[id];

			var i = iterators[id];
			// At the end of the path, acceleration is left as it was.
			if (i == path.Count) {
				return;
			}

			var point = path[i];
			Vector3 posNow = posData[id];
			var vec = point - posNow;
			float dist = Vector3.SqrMagnitude(vec);
			// Magnitude is always accSpeed, whatever the distance.
			acc = vec.normalized * accSpeed;
			accData[id] = acc;
		}
	}
	
	internal struct PathMovementJobSingle : IJob {
		[WriteOnly] public NativeList<Vector3> accData;
		[ReadOnly] public NativeList<Vector3> path;
		[ReadOnly] public NativeList<Vector3> posData;
		[ReadOnly] public NativeList<WaitData> waitData;
		[ReadOnly] public NativeList<int> iterators;

		public int id;
		public float accSpeed;

		public void Execute() {
			if (!waitData[id].Moving) {
				accData[id] = Vector3.zero;
				return;
			}

			var i = iterators[id];
			if (i == path.Count) {
				return;
			}

			Vector3 point = path[i];
			Vector3 posNow = posData[id];
			var vec = point - posNow;
			float dist = Vector3.SqrMagnitude(vec);
			// Lerp clamps its factor to 0..1, so magnitude rises from 10% to 100% of accSpeed as
			// squared distance goes from 0 to 200. With accSpeed 10 and dist 50, t is 0.25 and
			// magnitude is 1 + 0.25 * 9 = 3.25.
			float magnitude = Mathf.Lerp(accSpeed * 0.1f, accSpeed, dist / 200);
			accData[id] = vec.normalized * magnitude;
		}
	}

	public class PathFinderManager : MonoBehaviour, IBaseManager {
		[SerializeField] private static PathFinderManager instance = default;
		public Vector3 homePosition = default;

		private MovementManager moveManager;

		public PathMovement[] components;
		public static JobHandle findPointHandle;

		public float pointDistThreshold;

		public Material pathDrawMat = default;

		public static PathFinderManager Instance {
			get => instance;
			private set => instance = value;
		}

		//Sets singleton of manager
		private void Awake() {
			// Runs on every manager, including duplicates that do not become the instance.
			components = FindObjectsOfType<PathMovement>(); //Cannot get them at start because they start on Awake
			if (Instance == null) {
				Instance = this;
				destroyed = false;
			}

			homePosition = transform.position;
		}
		
		void Start() {
			moveManager = this.GetComponent<MovementManager>();
		}

		private void Update() {
		}

		private bool destroyed = false;
		[SerializeField] public float executionPriority = default;
		public float Priority => executionPriority;

		public void Destroy() {
			// Waits for the job behind the shared static handle before the guard, so this happens
			// on every call, even repeated ones.
			findPointHandle.Complete();
			if (destroyed) return;
			destroyed = true;

			// Destroys each collected PathMovement once, since the flag above blocks later calls.
			foreach (var t in components) {
				t.Destroy();
			}
		}
		
		public void Disable() {
			Destroy();
		}

		public void SyncedWorkPre() {
		}

		public void FirstCycle() {

		}

		public void SecondCycle() {
		}

		public void SyncedWorkPost() {

		}
	}
}

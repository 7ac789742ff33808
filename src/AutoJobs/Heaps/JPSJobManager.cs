/*
 * Jobs for one step of a ray-based path search. JPSGetCurrentNodeSingle pops the next node from
 * the open heap, writes its index to casterID[0] and builds one ray from that node toward the
 * target. JPSSetupRaySearchSingle builds one ray per cast direction from the same node.
 * JPSWorkerRaySingle turns each ray result into a candidate node, snaps it to whole-number
 * coordinates and pushes it onto the open heap unless that grid point is already in the closed
 * set. A casterID of -1 makes both later jobs do nothing.
 */
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;
using UnityEngine;
using UnityEngine.Profiling;
using JobMovement;
using JetBrains.Annotations;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using FlexibleNativeTypes;
using static FlexibleNativeTypes.UnsafeUtility2;

namespace Pathfinding {
	public struct JPSWorkerRaySingle : IJobParallelFor {
        [ReadOnly] public NativeArray<RaycastHit> hits;
        [ReadOnly] public NativeArray<Vector3> castDir;
        [ReadOnly] public NativeArray<int> casterID;
        [ReadOnly] public int compID;
        [ReadOnly] public float rayDist;
        public JPSNodeSoA inUse;
        public NativeVec3Hashset closedSet;
        public NativeNodeHeap openSet;
        public Vector3 end;

        public void Execute(int i) {
			var casterIdNow = casterID[0];
            // -1 means the open heap was empty, so no node is expanded.
            if (casterIdNow == -1) return;
			var info = hits[i];
			var posNow = inUse.positions[casterIdNow];
			Vector3 posToTest;
			float cost;
			// A zero normal marks a ray that hit nothing. A hit places the candidate off the
			// surface along its normal, with the hit distance as cost. A miss places it rayDist*5
			// along the cast direction, with that length as cost.
			if (info.normal != Vector3.zero) {
				posToTest = info.point + info.normal;
				cost = info.distance;
			}
			else {
				var direction = castDir[i];
				cost = rayDist * 5f;
				posToTest = posNow + direction * cost;

			}

			// Rounds each coordinate, so (1.4, 2.6, -3.7) becomes (1, 3, -4). Nearby candidates
			// therefore share one closed-set key, and Add returning false drops the repeat.
			var newCompPos = JPSNodeUtility.GenCompPos(ref posToTest);
			if (closedSet.Add(newCompPos)) {
				var item =
					inUse.Add(ref posToTest, ref end, ref newCompPos, casterIdNow);

				openSet.Push(item);
			}
		}
	}


	public struct JPSGetCurrentNodeSingle : IJob {
        [WriteOnly] public NativeArray<RaycastCommand> raycastCommand;
        [WriteOnly] public NativeArray<int> casterID;
        [ReadOnly] public Vector3 targetPos;
        [ReadOnly] public LayerMask mask;
        [ReadOnly] public int compID;
        public JPSNodeSoA inUse;
        public NativeNodeHeap openSet;

        public void Execute() {
            // With no nodes stored, it returns without writing casterID or the ray command.
            if (inUse.Count == 0) return;
            var index = openSet.Pop();
            if (index != -1) {
                casterID[0] = index;
            }
            else {
                casterID[0] = index;
                return;
            }

            var position = inUse.positions[index];
            var directionV = targetPos - position;
            var m = directionV.magnitude;
            var direction = directionV / m;
            // m is the distance to the target, so the ray ends at the target and reports at most
            // one hit.
            raycastCommand[0] = new RaycastCommand(position, direction, m, (int)mask, 1);
        }
	}

	public struct JPSSetupRaySearchSingle : IJobParallelFor {
        public NativeArray<RaycastCommand> raycastCommands;
		[ReadOnly] public NativeArray<Vector3> castDir;
        [ReadOnly] public NativeArray<int> casterID;
        [ReadOnly] public float rayDist;
        [ReadOnly] public LayerMask mask;
        public JPSNodeSoA inUse;

        public void Execute(int i) {
	        var casterIdNow = casterID[0];
	        if (casterIdNow == -1) {
		        return;
	        }
	        
            var position = inUse.positions[casterIdNow];
            // These rays have unlimited length and report at most one hit each.
            raycastCommands[i] = new RaycastCommand(position, castDir[i], float.MaxValue, (int)mask, 1);
        }
    }

	//Used for static heap where elements do not change, testing purposes only
	class SortedListCompare : IComparer<float> {
		/// <summary>
		/// Never returns 0, because equal values compare as smaller.
		/// </summary>
		public int Compare(float x, float y) => x > y ? 1 : -1;
	}

	public class V3Compare : IEqualityComparer<Vector3> {
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool Equals([NotNull] Vector3 x, [NotNull] Vector3 y) => x.x == y.x && x.y == y.y && x.z == y.z;

		/// <summary>
		/// Mixes each component's hash into the running value by multiply-then-xor, then returns
		/// the absolute value. Equals compares the components exactly.
		/// </summary>
		public unsafe int GetHashCode(Vector3 obj) {
			var hash = unchecked((int)2166136261);
			hash = hash * 16777619 ^ obj.x.GetHashCode();
			hash = hash * 16777619 ^ obj.y.GetHashCode();
			hash = hash * 16777619 ^ obj.z.GetHashCode();
			return Mathf.Abs(hash);
		}
	}

	public static class JPSNodeUtility {
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static float SqrMag(ref Vector3 a, ref Vector3 b) => Vector3.SqrMagnitude(a - b);

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Vector3 GenCompPos(ref Vector3 a) =>
			new Vector3() {x = Mathf.Round(a.x), y = Mathf.Round(a.y), z = Mathf.Round(a.z)};
	}
}

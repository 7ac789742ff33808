/*
 * Base agent behaviour that reads and writes its velocity, acceleration and position through
 * MovementUtility, keyed by the compId of its AgentIdComponent.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

namespace JobMovement {
	public class BaseMovement : MonoBehaviour {
		public bool DebugForces = false;
		private int compID = -1;

		/// <summary>
		/// Fetches and caches compId on first use if it is still -1, so the properties work even
		/// before Start runs.
		/// </summary>
		public int movementID => compID == -1 ? compID = this.GetComponent<AgentIdComponent>().compId : compID;

		protected virtual void Start() {
			this.compID = this.GetComponent<AgentIdComponent>().compId;
		}

		public Vector3 vel {
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get => MovementUtility.GetVel(movementID);
		}
		public Vector3 acc {
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get => MovementUtility.GetAcc(movementID);
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			set => MovementUtility.SetAcc(movementID, value);
		}
		public Vector3 pos {
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get => MovementUtility.GetPos(movementID);
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			set => MovementUtility.SetPos(movementID, value);
		}


		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		protected virtual void MoveTowards(Vector3 target, float speed) {
			var toGo = target - pos;
			// Sets acceleration only. The normalized direction keeps its size at speed whatever
			// the distance, and it is zero when pos already equals target.
			acc = toGo.normalized * speed;
		}
	}
}

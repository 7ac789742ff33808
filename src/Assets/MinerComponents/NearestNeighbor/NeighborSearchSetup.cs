/*
 * Jobs that work out which agents can see each other. Every ordered pair of positions is flattened
 * into one index, with outer as the source and inner as the target. One job builds a raycast per
 * pair. Another turns the raycast results into per-agent visibility bits. A third linecasts
 * through the octree and fills both directions of each pair.
 */
using UnityEngine;
using Unity.Jobs;
using Unity.Collections;

using JobMovement;
using FlexibleNativeTypes;
namespace NearestNeighbor
{
    public struct NeighborSetupRaycast : IJobParallelFor
    {
        [WriteOnly] public NativeArray<RaycastCommand> commands;
        [ReadOnly] public NativeList<Vector3> positions;
        [ReadOnly] public int groupSize;
        [ReadOnly] public LayerMask mask;

        /// <summary>
        /// Approximates a square root by halving the float's exponent bits. It is close but not
        /// exact, and zero returns zero directly.
        /// </summary>
        float FastSqrt(float f)
        {
            if (f == 0)
                return 0;


            FloatIntUnion u;
            u = new FloatIntUnion();
            u.f = f;
            u.i -= 8388608; //  subtract 2^23 from exponent
            u.i >>= 1;      //  divide by 2
            u.i += 536870912;   // add ((127-127/2) << 23) to exponent

            return u.f;
        }

        public void Execute(int index)
        {

            // With groupSize 20, index 45 gives outer 2 (source) and inner 5 (target).
            int outer = index / groupSize;
            int inner = index % groupSize;

            Vector3 target = positions[inner];
            Vector3 source = positions[outer];

            Vector3 diff = target - source;

            float dist = FastSqrt(Vector3.Dot(diff, diff));


            // The ray starts at the source and points at the target, with length equal to their
            // distance, so only blockers between the two count.
            commands[index] = new RaycastCommand(source, diff / dist, dist, mask.value);
        }
    }

    public struct NeighborRayHitToArray : IJobParallelFor
    {
        [ReadOnly] public NativeArray<RaycastHit> hits;
        [ReadOnly] public NativeList<NativeBitArray> bitArr;

        [ReadOnly] public int groupSize;
        public void Execute(int index)
        {
            int outer = index / groupSize;
            int inner = index % groupSize;

            NativeBitArray temp = bitArr[outer];
            // A zero hit normal means the ray struck nothing, so a true bit means the target is
            // visible from the source.
            temp[inner] = hits[index].normal == Vector3.zero;
        }

    }

    internal struct SetNeighborArray : IJobParallelFor
    {
        [ReadOnly] public NativeList<Vector3> positions;
        public NativeList<NativeBitArray> canSeeNeighbor;

        public unsafe void Execute(int index)
        {
            Vector3 source = positions[index];
            NativeBitArray sourceBits = canSeeNeighbor[index];

            // Only later indices are tested, and each result is written to both rows. For index 2,
            // the pair with 3 sets bit 3 of row 2 and bit 2 of row 3, so each pair is linecast
            // once.
            for (int other = index + 1; other < positions.Capacity; other++)
            {
                bool visible = NeighborUtility.LineCast(source, positions[other], SpatialPartitioning.OctreeUtility.octreePtr);
                NativeBitArray otherBits = canSeeNeighbor[other];
                sourceBits[other] = visible;
                otherBits[index] = visible;
            }
        }
    }

}

using System.Linq;
using UnityEngine;

namespace SpatialPartitioning
{
    public partial class Octree
    {
        // Splits an octant into its eight half-size children (stored breadth-first from GetChildIndex) and hands
        // the parent's contained bounds down to the children they intersect. Children that would fall past
        // Capacity are not created and the octant stays a leaf.
        protected override void Subdivide(int index)
        {
            int childIndex = GetChildIndex(index);
            if (childIndex + 7 >= Capacity)
                return;

            CreateOctant(index);
            SetChildren(index);

            int[] parentBounds = containedBounds[index] ?? new int[0];
            for (int i = 0; i < 8; i++)
            {
                Bounds child = octantBounds[childIndex + i];
                containedBounds[childIndex + i] = parentBounds.Where(b => containedBoundArr[b].Intersects(child)).ToArray();
            }
        }

        // Child i lies on the positive side of x for bit 0 of i, of z for bit 1 and of y for bit 2
        void AddToOctantBounds(int index)
        {
            Bounds parent = octantBounds[index];
            Bounds child = new Bounds(parent.center, parent.size * 0.5f);
            Vector3 offset = parent.extents * 0.5f;
            int childIndex = GetChildIndex(index);

            for (int i = 0; i < 8; i++)
            {
                Vector3 pos = parent.center + new Vector3(
                    (i & 1) == 0 ? -offset.x : offset.x,
                    (i & 4) == 0 ? -offset.y : offset.y,
                    (i & 2) == 0 ? -offset.z : offset.z);
                SetChildBounds(child, pos, childIndex, i);
            }
        }

        // Children start one level below their parent, active and unexplored
        void AddBitData(int index)
        {
            int childIndex = GetChildIndex(index);
            for (int i = 0; i < 8; i++)
            {
                bitData[childIndex + i] = default;
                bitData[childIndex + i].CurrentLevel = (byte)(bitData[index].CurrentLevel + 1);
                bitData[childIndex + i].CelActive = true;
            }
        }
    }
}

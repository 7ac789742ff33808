/*
 * Overlays an int and a float on the same bytes to reinterpret bits.
 */
using System.Runtime.InteropServices;
using UnityEngine;

namespace NearestNeighbor
{
    [StructLayout(LayoutKind.Explicit)]
    public struct FloatIntUnion
    {
        [FieldOffset(0)]
        public int i;
        [FieldOffset(0)]
        public float f;
    }
}

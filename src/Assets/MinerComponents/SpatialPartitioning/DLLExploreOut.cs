/*
 * Sequential-layout interop struct: explored and unexplored counts, two int pointers, an untyped
 * pointer.
 */
using System.Runtime.InteropServices;

namespace SpatialPartitioning
{
    [StructLayout(LayoutKind.Sequential)]
    public struct DLLExploreOut
    {
        public int exploredLength;
        public int unexploredLength;

        public unsafe int* evPtr;
        public unsafe int* uvPtr;

        public unsafe void* holderPtr;
    }
}

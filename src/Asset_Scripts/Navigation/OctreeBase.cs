/*
 * Defines the shared storage and index arithmetic for octrees whose octants live in flat arrays.
 * Per-octant flags are packed into one TreeBitData byte each, and Dispose releases both the native
 * tree and the unmanaged per-octant index blocks. Subclasses supply octant creation, subdivision,
 * insertion and lookup.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using UnityEngine;
namespace SpatialPartitioning
{
    /// <summary>
    /// Exactly one byte with no padding, so an array of these can be passed by pointer as a plain
    /// byte array: bits 0-3 hold the level, bit 4 HasChildren, bit 5 CelActive, bit 6 Explored and
    /// bit 7 Considered.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 1)]
    public struct TreeBitData
    {
        [FieldOffset(0)]
        byte bitField;

        public byte CurrentLevel 
        { 
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => (byte)(bitField & 0b00001111);
            // Clears the low four bits and adds the masked value, leaving the flags intact. Only
            // levels 0 to 15 fit, so a level of 17 is stored as 1. For example, 0b00110101 set to
            // 3 gives 0b00110011.
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set => bitField = (byte)((bitField & ~0b00001111) + (value & 0b00001111));
        }

        public bool HasChildren 
        { 
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => (bitField & 0b00010000) != 0;
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set
            {
                if (value)
                    bitField |= 0b00010000;
                else
                    bitField &= 0b11101111;
            }
        }
        public bool CelActive 
        { 
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => (bitField & 0b00100000) != 0; 
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set
            {
                if (value)
                    bitField |= 0b00100000;
                else
                    bitField &= 0b11011111;
            }

        }
        public bool Explored 
        { 
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => (bitField & 0b01000000) != 0;
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set
            {
                if (value)
                    bitField |= 0b01000000;
                else
                    bitField &= 0b10111111;
            }

        }
        public bool Considered 
        { 
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => (bitField & 0b10000000) != 0;
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set
            {
                if (value)
                    bitField |= 0b10000000;
                else
                    bitField &= 0b01111111;
            }

        }

        public static implicit operator byte(TreeBitData data) => data.bitField;
    }

    public abstract class OctreeBase : IDisposable
    {
        /// <summary>
        /// Handle returned by CopyOctreeToCPP and passed to DeleteOctree.
        /// </summary>
        public unsafe void* UnmanagedPtr;
        public Bounds[] octantBounds;
        public Bounds[] containedBoundArr;
        /// <summary>
        /// Per-octant arrays of indices into containedBoundArr; an entry is null for octants never
        /// visited.
        /// </summary>
        public int[][] containedBounds;
        public TreeBitData[] bitData;

        /// <summary>
        /// Unmanaged copies of the containedBounds entries, one per octant, released in Dispose.
        /// </summary>
        public IntPtr[] toJaggedCPP;
        IntPtr containedBoundsPtr;

        public byte octantCapacity; 
        public byte maxLayers;

        public bool disposed = false;

        /// <summary>
        /// Number of octant slots, fixed when octantBounds is allocated.
        /// </summary>
        public int Capacity => octantBounds.Length;

        [DllImport("libOctreeCPP", EntryPoint = "DeleteOctree")]
        unsafe static extern void DeleteUnmanagedOctree(void * ptr);

        /// <summary>
        /// Releases the native tree first, then every entry of toJaggedCPP, then marks the tree
        /// disposed.
        /// </summary>
        public unsafe void Dispose()
        {
            DeleteUnmanagedOctree(UnmanagedPtr);
            foreach(var ptr in toJaggedCPP)
                Marshal.FreeHGlobal(ptr);
            disposed = true;
        }

        /// <summary>
        /// Children of octant i occupy 8i+1 to 8i+8: the root's are 1 to 8, and octant 2's are 17
        /// to 24.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int GetChildIndex(int index) => Mathf.Max(1, index * 8 + 1);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool HasChildren(int index) => bitData[index].HasChildren;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SetChildren(int index) => bitData[index].HasChildren = true;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool IsCelActive(int index) => bitData[index].CelActive;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SetCelActive(int index) => bitData[index].CelActive = true;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public byte GetCurrentLevel(int index) => bitData[index].CurrentLevel;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SetCurrentLevel(int index, byte currentLevel) => bitData[index].CurrentLevel = currentLevel;

        protected abstract void CreateOctant(int index);
        protected abstract void Subdivide(int index);
        public abstract void Add(int boundIndex);
        public abstract int[] GetOctantContents(int index);
        public abstract int Contains(Vector3 point);

    }
}

/*
 * Holds a shared visibility mask as a list of NativeBitArray rows, one row of count bits per
 * agent. Dispose frees each row and then the list.
 */
using System.Runtime.InteropServices;
using FlexibleNativeTypes;
using UnityEngine;
using Unity.Collections;

public static class NeighborUtility
{
    [DllImport("libOctreeCPP", EntryPoint = "LineCast")]
    public static extern unsafe bool LineCast(Vector3 a, Vector3 b, void* octreePtr);

    private static bool disposed;

    public static NativeList<NativeBitArray> NeighborMask;

    public static void Init(int count)
    {
        NeighborMask = new NativeList<NativeBitArray>(count, Allocator.Persistent);
        for (int i = 0; i < count; i++)
        {
            NeighborMask.Add(new NativeBitArray(count));
        }

        disposed = false;
    }
    
    public static void Dispose()
    {
        // Init clears this flag, so each Init is freed once.
        if (disposed) return;
        disposed = true;
        foreach (var item in NeighborMask)
        {
            item.Dispose();
        }
        NeighborMask.Dispose();
    }
}

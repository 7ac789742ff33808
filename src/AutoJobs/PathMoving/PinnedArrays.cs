/*
 * Wraps an int array pinned with a GCHandle, so its address stays fixed. That address can be
 * handed out as a raw pointer or IntPtr until Dispose or the finalizer frees the handle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;
using UnityEngine;
using Object = System.Object;

//Pins a primitive type array to the memory! Must free value.
public class PinnedIntArray : IDisposable, IEnumerable<int> {
	private int[] backingArr;
	
	[NonSerialized] private unsafe int* pinnedPtr;
	private GCHandle pinnedHandle;

	public unsafe PinnedIntArray(int size) {
		backingArr = new int[size];
		// The pointer taken inside fixed stays valid after the block ends, because the pinned
		// handle keeps the array from moving.
		fixed (int* rawPtr = backingArr) {
			pinnedHandle = GCHandle.Alloc(backingArr, GCHandleType.Pinned);
			pinnedPtr = rawPtr;
		}
	}

	/// <summary>
	/// Copies the values into a freshly pinned array, so the copy has its own address and handle.
	/// </summary>
	public PinnedIntArray(int[] tempArr) : this(tempArr.Length) {
		Array.Copy(tempArr, backingArr, tempArr.Length);
	}

	public PinnedIntArray(PinnedIntArray otherPinnedArr) : this(otherPinnedArr.backingArr) {}

	public int Length => backingArr.Length;

	public unsafe int* PinnedPtr => pinnedPtr;
	public unsafe static explicit operator IntPtr(PinnedIntArray a) => (IntPtr)a.pinnedPtr;

	public int this[int key] {
		get => backingArr[key];	
		set => backingArr[key] = value;
	}

	#region IDisposable Support
	private bool disposedValue = false;
	protected virtual void Dispose(bool disposing) {
		if (!disposedValue) {
			if (disposing) {
			}

			// Frees the pin once. After this the array may move, so PinnedPtr must not be used.
			pinnedHandle.Free();
			disposedValue = true;
		}
	}

	~PinnedIntArray() {
		// Frees the pin if Dispose was never called.
		Dispose(false);
	}

	// This code added to correctly implement the disposable pattern.
	public void Dispose() {
		Dispose(true);
	}
	#endregion

	public IEnumerator<int> GetEnumerator() => ((IEnumerable<int>)backingArr).GetEnumerator();
	IEnumerator IEnumerable.GetEnumerator() => ((IEnumerable<int>)backingArr).GetEnumerator();
}

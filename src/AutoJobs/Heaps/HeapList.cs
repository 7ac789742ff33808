/*
 * Stores ints in a growable array that doubles in size when full, and exposes them through
 * IList<int> so heap code can append at the back and read or write slots by index. Only the first
 * count slots hold live items. The rest of the array is spare capacity.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace HeapStuff {

	internal class DefaultComparer<T> : IComparer<T> where T : IComparable<T> {
		public int Compare(T x, T y) => x.CompareTo(y);
	}

	internal partial class HeapList : IList<int> {
		public int[] arr;
		public int Capacity;
		public int count;

		/// <summary>
		/// Copies the input so later changes to the caller's array do not reach the list. The list
		/// starts full, so the next Add reallocates.
		/// </summary>
		public HeapList(int[] toCopy) {
			this.arr = new int[toCopy.Length];
			Array.Copy(toCopy, this.arr, toCopy.Length);
			this.Capacity = toCopy.Length;
			this.count = toCopy.Length;
		}

		public HeapList(int capacity) {
			this.arr = new int[capacity];
			this.Capacity = capacity;
		}

		public HeapList() {
			this.arr = new int[4];
			this.Capacity = 4;
		}

		int ICollection<int>.Count => this.count;

		public bool IsReadOnly => false;

		public void Add(int item) {
			// Growth happens before the write, so arr[count] is always in range when it is
			// assigned.
			if (this.count == this.Capacity) this.Realloc();
			this.arr[this.count] = item;
			this.count++;
		}

		/// <summary>
		/// Zeroes only the live slots and keeps the array and its capacity, so refilling the list
		/// does not reallocate.
		/// </summary>
		public void Clear() {
			for (int i = 0; i < this.count; i++) {
				this.arr[i] = 0;
			}

			this.count = 0;
		}

		private void Realloc() {
			// Doubles the capacity. Max with 1 lets a list built with capacity 0 grow to 1, then
			// 2, 4 and so on.
			this.Capacity = Math.Max(1, this.Capacity * 2);
			Array.Resize(ref this.arr, this.Capacity);
		}

		public int IndexOf(int item) {
			for (var i = 0; i < this.count; i++) {
				if (this.arr[i] == item) return i;
			}
			return -1;
		}

		public bool Contains(int item) {
			for (var i = 0; i < this.count; i++) {
				if (this.arr[i] == item) return true;
			}
			return false;
		}

		public void CopyTo(int[] array, int arrayIndex) {
			Array.Copy(this.arr, 0, array, arrayIndex, this.count);
		}

		bool ICollection<int>.Remove(int item) {
			for (var i = 0; i < this.count; i++) {
				if (this.arr[i] == item) {
					this.RemoveAt(i);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Enumerates a segment over the first count elements, so spare slots are never yielded.
		/// </summary>
		public IEnumerator<int> GetEnumerator() => ((IEnumerable<int>)new ArraySegment<int>(this.arr, 0, this.count)).GetEnumerator();
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => this.GetEnumerator();

		public int this[int key] {
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get => this.arr[key];
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			set => this.arr[key] = value;
		}
	}

}

using System;
using System.Collections.Generic;

namespace HeapStuff {
	internal partial class IntHeap : IEnumerable<int> {
		/// <summary>
		/// Items sit in array order. Index 0 is treated as the top.
		/// </summary>
		private HeapList arr;
		private HeapDir dir;
		private IComparer<int> toCompare;

		public IntHeap(
			HeapDir _dir = HeapDir.Max,
			int alloc = 1,
			IComparer<int> custom_compare = null) {
			this.SetVars(alloc, _dir, custom_compare);
		}

		/// <summary>
		/// Capacity is sized to toCopy.Count so the pushes below never reallocate.
		/// </summary>
		public IntHeap(ICollection<int> toCopy,
			HeapDir _dir = HeapDir.Max,
			IComparer<int> custom_compare = null) {
			this.SetVars(toCopy.Count, _dir, custom_compare);
			foreach (var item in toCopy) {
				this.Push(item);
			}
		}

		public HeapDir Direction => this.dir;

		//Actual size of the heap
		public int Count => this.arr.count;

		//Item at zero index, min or max
		public int TopOrDefault => this.arr.count > 0 ? this.arr[0] : -1;

		//Push function, adds item to back then uses upheap
		//Time O(1) + logN
		public void Push(int item) {
			// Add may double the backing array when it is full.
			this.arr.Add(item);
			this.UpHeap();
		}

		//Resets the whole heap
		public void Clear() {
			// Only items are removed. Direction and comparer stay as set.
			this.arr.Clear();
		}

		//Swap function with pointers
		private unsafe void Swap(int* a, int* b) {
			// Both values are read before either write, so the swap needs no third slot.
			var tempA = *a;
			var tempB = *b;
			*b = tempA;
			*a = tempB;
		}

		//Sets variables used in defining heaps
		private void SetVars(
			int alloc,
			HeapDir _dir,
			IComparer<int> custom_compare) {
			this.arr = new HeapList(alloc);
			this.dir = _dir;
			// A null comparer falls back to the natural int order through CompareTo.
			this.toCompare = custom_compare ?? new DefaultComparer<int>();
		}

		//Tests if in logical order, finds conflicts
		public bool IsInOrder() {
			// Each element is checked only against the root, not parent against child. Starts at 1
			// because index 0 is the root. A dir that is neither Max nor Min always yields true.
			for (var i = 1; i < this.arr.count; i++) {
				if (this.dir == HeapDir.Max) {
					if (this.toCompare.Compare(this.arr[0], this.arr[i]) < 0) return false;
				}
				else if (this.dir == HeapDir.Min) {
					if (this.toCompare.Compare(this.arr[0], this.arr[i]) > 0) return false;
				}
			}
			return true;
		}

		public IEnumerator<int> GetEnumerator() => ((IEnumerable<int>)this.arr).GetEnumerator();
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() =>
			((IEnumerable<int>)this.arr).GetEnumerator();
	}

}

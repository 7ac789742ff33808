namespace HeapStuff {
	internal partial class IntHeap {
		//Removes and returns the top item, moving the last one to the top and down the heap
		//Time O(logN)
		public int Pop() {
			var top = this.TopOrDefault;
			if (this.arr.count == 0) return top;
			this.arr[0] = this.arr[this.arr.count - 1];
			this.arr.RemoveAt(this.arr.count - 1);
			this.DownHeap();
			return top;
		}

		//Moves the last item up while it belongs before its parent
		private unsafe void UpHeap() {
			fixed (int* p = this.arr.arr) {
				for (var i = this.arr.count - 1; i > 0 && this.Before(p[i], p[(i - 1) / 2]); i = (i - 1) / 2) {
					this.Swap(p + i, p + (i - 1) / 2);
				}
			}
		}

		//Moves the top item down while one of its children belongs before it
		private unsafe void DownHeap() {
			fixed (int* p = this.arr.arr) {
				var i = 0;
				while (true) {
					var first = i;
					var left = 2 * i + 1;
					var right = left + 1;
					if (left < this.arr.count && this.Before(p[left], p[first])) first = left;
					if (right < this.arr.count && this.Before(p[right], p[first])) first = right;
					if (first == i) return;
					this.Swap(p + i, p + first);
					i = first;
				}
			}
		}

		//True when a belongs nearer the top than b: the larger in a max heap, the smaller in a min heap
		private bool Before(int a, int b) =>
			this.dir == HeapDir.Max ? this.toCompare.Compare(a, b) > 0 : this.toCompare.Compare(a, b) < 0;
	}
}

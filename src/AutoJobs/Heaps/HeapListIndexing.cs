using System;

namespace HeapStuff {
	internal partial class HeapList {
		//Inserts an item at index, moving the ones after it back
		public void Insert(int index, int item) {
			if (this.count == this.Capacity) this.Realloc();
			Array.Copy(this.arr, index, this.arr, index + 1, this.count - index);
			this.arr[index] = item;
			this.count++;
		}

		//Removes the item at index, moving the ones after it forward
		public void RemoveAt(int index) {
			this.count--;
			Array.Copy(this.arr, index + 1, this.arr, index, this.count - index);
			this.arr[this.count] = 0;
		}
	}
}

using System;
using System.Collections;
using System.Collections.Generic;
using Unity.Collections;

namespace FlexibleNativeTypes
{
    /// <summary>
    /// A list handle whose copies share one storage, also after it grows. Count is the number of elements added
    /// with Add (Clear resets it); Capacity is the allocated length, and every slot below it can be read and written.
    /// </summary>
    public struct NativeList<T> : IDisposable, IEnumerable<T> where T : struct
    {
        class Storage
        {
            public T[] items;
            public int count;
        }

        readonly Storage storage;

        public NativeList(int capacity, Allocator allocator)
        {
            storage = new Storage { items = new T[capacity] };
        }

        public int Count => storage.count;
        public int Capacity => storage.items.Length;

        public T this[int index]
        {
            get => storage.items[index];
            set => storage.items[index] = value;
        }

        public void Add(T item)
        {
            if (storage.count == storage.items.Length)
                Array.Resize(ref storage.items, Math.Max(4, storage.items.Length * 2));
            storage.items[storage.count++] = item;
        }

        public void Clear() => storage.count = 0;

        public T[] ToArray() => (T[])storage.items.Clone();

        public void Dispose()
        {
            if (storage == null) return;
            storage.items = new T[0];
            storage.count = 0;
        }

        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)storage.items).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// A fixed number of bits; copies share them, so a job can write through its copy.
    /// </summary>
    public struct NativeBitArray : IDisposable
    {
        readonly bool[] bits;

        public NativeBitArray(int length)
        {
            bits = new bool[length];
        }

        public int Length => bits.Length;

        public bool this[int index]
        {
            get => bits[index];
            set => bits[index] = value;
        }

        public void Dispose() { }
    }
}

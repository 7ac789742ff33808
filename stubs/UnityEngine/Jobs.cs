// Stand-in for the Unity engine (headless, not Unity): the job system runs each job when it is
// scheduled and hands back a completed handle; native containers are handles whose copies share storage.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Jobs;

namespace Unity.Jobs
{
    public interface IJob { void Execute(); }
    public interface IJobParallelFor { void Execute(int index); }

    public struct JobHandle
    {
        public bool IsCompleted => true;
        public void Complete() { }
        public static JobHandle CombineDependencies(JobHandle job0, JobHandle job1) => default;
    }

    public static class IJobExtensions
    {
        public static JobHandle Schedule<T>(this T jobData, JobHandle dependsOn = default) where T : struct, IJob
        {
            jobData.Execute();
            return default;
        }
    }

    public static class IJobParallelForExtensions
    {
        /// <summary>
        /// The batch count and dependsOn are ignored, and the indices run in order on the calling
        /// thread, whereas Unity splits them into batches across worker threads.
        /// </summary>
        public static JobHandle Schedule<T>(this T jobData, int arrayLength, int innerloopBatchCount, JobHandle dependsOn = default) where T : struct, IJobParallelFor
        {
            for (int i = 0; i < arrayLength; i++) jobData.Execute(i);
            return default;
        }
    }
}

namespace UnityEngine.Jobs
{
    public interface IJobParallelForTransform { void Execute(int index, TransformAccess transform); }

    public struct TransformAccess
    {
        readonly Transform transform;
        internal TransformAccess(Transform t) { transform = t; }
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
    }

    public struct TransformAccessArray : IDisposable
    {
        readonly Transform[] transforms;
        public TransformAccessArray(Transform[] transforms) { this.transforms = transforms; }
        public int length => transforms.Length;
        public Transform this[int index] => transforms[index];
        public void Dispose() { }
    }

    public static class IJobParallelForTransformExtensions
    {
        public static Unity.Jobs.JobHandle Schedule<T>(this T jobData, TransformAccessArray transforms, Unity.Jobs.JobHandle dependsOn = default) where T : struct, IJobParallelForTransform
        {
            for (int i = 0; i < transforms.length; i++)
                if (transforms[i] != null) jobData.Execute(i, new TransformAccess(transforms[i]));
            return default;
        }
    }
}

namespace Unity.Collections
{
    public enum Allocator { Temp, TempJob, Persistent }

    [AttributeUsage(AttributeTargets.Field)] public sealed class ReadOnlyAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class WriteOnlyAttribute : Attribute { }

    public struct NativeArray<T> : IDisposable, IEnumerable<T> where T : struct
    {
        internal T[] items;

        public NativeArray(int length, Allocator allocator)
        {
            // blittable elements are pinned so that a pointer to them stays valid
            items = RuntimeHelpers.IsReferenceOrContainsReferences<T>() ? new T[length] : GC.AllocateArray<T>(length, pinned: true);
        }
        public NativeArray(T[] array, Allocator allocator) : this(array.Length, allocator) => Array.Copy(array, items, array.Length);

        public int Length => items.Length;
        public bool IsCreated => items != null;
        public T this[int index] { get => items[index]; set => items[index] = value; }
        public T[] ToArray() => (T[])items.Clone();
        /// <summary>
        /// This frees nothing and leaves IsCreated true, whereas Unity releases the memory and
        /// IsCreated then reads false.
        /// </summary>
        public void Dispose() { }
        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)items).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }
}

namespace Unity.Collections.LowLevel.Unsafe
{
    public static class UnsafeUtility
    {
        public static unsafe void CopyStructureToPtr<T>(ref T input, void* ptr) where T : struct => System.Runtime.CompilerServices.Unsafe.Write(ptr, input);
    }

    public static class NativeArrayUnsafeUtility
    {
        public static unsafe void* GetUnsafePtr<T>(this NativeArray<T> nativeArray) where T : struct =>
            System.Runtime.CompilerServices.Unsafe.AsPointer(ref MemoryMarshal.GetArrayDataReference(nativeArray.items));
    }
}

/*
 * Loads the Samples scene and calls library types directly: the spatial hash, a transform job,
 * texture and mesh processing, ThreadedHeapManager ordering and concurrent pops, CascadeInherit's
 * CallAllVersions, ExploreTask completion, and PathPoints. Private state is read through
 * reflection wherever the samples keep it in non-public fields.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using CascadeInheritance;
using HeapStuff;
using SpatialPartitioning;
using UnityEngine;
using Xunit;
using static Robotics.Tests.Play;

namespace Robotics.Tests
{
    // L1-L7: the Samples scene and the library calls
    public class SampleTests
    {
        [Fact]
        public void SpatialHashRecordsTheMovingComponents()
        {
            var player = Scene("Samples", 10);
            // spatialHash is a private static field of HashPosition, read through reflection so
            // membership can be checked directly.
            var hash = (ConcurrentSpatialHash<Vector3>)typeof(HashPosition).GetField("spatialHash", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            var moved = Object.FindObjectsOfType<HashTestComponent>().Select(c => c.transform.position).ToArray();
            Assert.Equal(4, moved.Length);
            // Every recorded position must be in the hash; one more frame must then move the first
            // component.
            Assert.All(moved, p => Assert.True(hash.TryContains(p)));
            player.Step();
            Assert.NotEqual(moved[0], Object.FindObjectsOfType<HashTestComponent>()[0].transform.position);
        }

        [Fact]
        public void TransformJobMovesTheSpawnedObjectsAndTheVectorSetLogsMembership()
        {
            Test test = null;
            string log = Log(() =>
            {
                Scene("Samples", 5);
                test = Object.FindObjectOfType<Test>();
            });
            // The regex counts every occurrence of True anywhere in the captured log, not just
            // whole lines.
            Assert.Equal(20, Regex.Matches(log, "True").Count);
            Assert.Equal(10, test.xforms.length);
            for (int i = 0; i < 10; i++)
                Assert.True(Near(test.GetPos(i), test.xforms[i].position, 1e-4f));
        }

        [Fact]
        public unsafe void TextureGetsRedRowsAndTheCubeMeshSmoothNormals()
        {
            Scene("Samples");
            var tex = (Texture2D)typeof(TextureTest).GetField("tex", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Object.FindObjectOfType<TextureTest>());
            // The texture's bytes are read through its native pointer as RGBA, so pixel 0 must be
            // opaque red.
            byte* pixels = (byte*)tex.GetNativeTexturePtr();
            Assert.Equal(new byte[] { 255, 0, 0, 255 }, new[] { pixels[0], pixels[1], pixels[2], pixels[3] });
            // The last pixel of row 9 in a 256-wide texture at 4 bytes per pixel sits at
            // (9*256+255)*4 = 10236; its red byte is 255, and the next pixel, row 10's first, has
            // red 0, so red ends after row 9.
            int lastRed = (9 * 256 + 255) * 4;
            Assert.Equal(255, pixels[lastRed]);
            Assert.Equal(0, pixels[lastRed + 4]);

            var cube = Object.FindObjectOfType<SelectCubeMeshProcessing>();
            Vector3[] vertices = cube.GetComponent<MeshFilter>().mesh.vertices, normals = cube.GetComponent<MeshFilter>().mesh.normals;
            // The corner (0.5,0.5,0.5) occurs in several of the cube's 24 vertices; the first
            // match is taken, and every copy must share its normal, so each face meeting there
            // carries the same normal.
            int corner = System.Array.IndexOf(vertices, new Vector3(0.5f, 0.5f, 0.5f));
            Assert.Equal(new Vector3(1 / 2f, 1, 1).normalized, normals[corner]);
            Assert.All(Enumerable.Range(0, 24).Where(i => vertices[i] == vertices[corner]), i => Assert.Equal(normals[corner], normals[i]));
        }

        class ByDistanceFromTen : IComparer<int>
        {
            /// <summary>
            /// Orders by distance from 10, so 9 and 11 compare equal.
            /// </summary>
            public int Compare(int x, int y) => System.Math.Abs(x - 10).CompareTo(System.Math.Abs(y - 10));
        }

        /// <summary>
        /// Pops until Pop returns false, which yields the heap's full order and leaves the heap
        /// empty.
        /// </summary>
        static List<int> Drain(ThreadedHeapManager heap)
        {
            var popped = new List<int>();
            while (heap.Pop(out int v)) popped.Add(v);
            return popped;
        }

        [Fact]
        public void HeapsPopInTheirOrder()
        {
            int[] values = { 7, 3, 15, 1, 9, 12, 4 };
            var min = new ThreadedHeapManager(2, HeapDir.Min);
            var max = new ThreadedHeapManager(2, HeapDir.Max);
            var custom = new ThreadedHeapManager(1, HeapDir.Min, new ByDistanceFromTen());
            foreach (var v in values)
            {
                min.Push(v);
                max.Push(v);
                custom.Push(v);
            }
            Assert.Equal(7, min.TotalCount);
            Assert.True(max.GetTop(out int top) && top == 15);
            Assert.Equal(values.OrderBy(v => v), Drain(min));
            Assert.Equal(values.OrderByDescending(v => v), Drain(max));
            // Distances from 10 are 9:1, 12:2, 7:3, 15:5, 4:6, 3:7 and 1:9, which gives the
            // expected order.
            Assert.Equal(new[] { 9, 12, 7, 15, 4, 3, 1 }, Drain(custom));

            // threads popping at once each take a value of their own, and none is lost
            var shared = new ThreadedHeapManager(4, HeapDir.Min);
            // 20000 distinct values; once four parallel loops have drained the heap, the sorted
            // results must equal 0..19999 exactly, so no value is duplicated or lost.
            for (int i = 0; i < 20000; i++) shared.Push(i);
            var taken = new System.Collections.Concurrent.ConcurrentBag<int>();
            System.Threading.Tasks.Parallel.For(0, 4, _ => { while (shared.Pop(out int v)) taken.Add(v); });
            Assert.Equal(Enumerable.Range(0, 20000), taken.OrderBy(v => v));
        }

        /// <summary>
        /// Three levels, each adding its own name, so the contents of made show which versions ran
        /// and in what order.
        /// </summary>
        class Calls : CascadeInherit
        {
            public readonly List<string> made = new List<string>();
            protected virtual void Work() => made.Add("Calls");
        }

        class Middle : Calls
        {
            protected override void Work() => made.Add("Middle");
        }

        class Last : Middle
        {
            protected override void Work() => made.Add("Last");
            /// <summary>
            /// Passes the runtime type, CascadeInherit as the stop type, and the method name; the
            /// test expects Work to run as declared by each class from Calls down to Last, not only
            /// the final override.
            /// </summary>
            public void CallAll() => CallAllVersions(GetType(), typeof(CascadeInherit), this, "Work");
        }

        [Fact]
        public void CascadeCallsEachClassesOwnVersionBaseFirst()
        {
            var last = new GameObject().AddComponent<Last>();
            last.CallAll();
            Assert.Equal(new[] { "Calls", "Middle", "Last" }, last.made);
        }

        [Fact]
        public void ExploreTaskRunsAsACoroutineAndReportsCompletion()
        {
            var player = Scene("Samples");
            var task = new Autonomy.ExploreTask();
            // The coroutine runs on the scene's PathPoints; the task is not complete straight
            // after starting, but must be after one frame.
            Object.FindObjectOfType<PathPoints>().StartCoroutine(task.RunTask(0));
            Assert.False(task.IsComplete);
            player.Step();
            Assert.True(task.IsComplete);

            // completing a pending task ends it, without waiting on the coroutine
            var pending = new Autonomy.ExploreTask();
            Object.FindObjectOfType<PathPoints>().StartCoroutine(pending.RunTask(1));
            // Complete runs on a background thread, and Join waits at most 2 s, so a Complete that
            // blocks fails the test instead of hanging it.
            var completing = new System.Threading.Thread(pending.Complete) { IsBackground = true };
            completing.Start();
            Assert.True(completing.Join(2000));
            Assert.True(pending.IsComplete);
        }

        [Fact]
        public void PathPointsHandsOutItsChildrensPositions()
        {
            Scene("Samples");
            // Positions of the direct children of PathPoints, the only values GetPair and GetPoint
            // may return.
            var children = GameObject.Find("PathPoints").transform.Cast<Transform>().Select(t => t.position).ToArray();
            for (int i = 0; i < 20; i++)
            {
                PathPoints.GetPair(out var a, out var b);
                Assert.NotEqual(a, b);
                Assert.Contains(a, children);
                Assert.Contains(PathPoints.GetPoint(), children);
            }
        }
    }
}

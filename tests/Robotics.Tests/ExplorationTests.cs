/*
 * These tests check autonomous exploration at two levels: whole simulations run through the
 * Player, and Octree and OctreeUtility called directly. The octree tests build small trees with a
 * 16-unit root and three levels, query octant levels, contents and ray hits, and Dispose each
 * tree. The last test runs one frame of a simulation and explores along a single raycast. It then
 * follows cells through the unexplored, explored and limbo sets, between which
 * FindClosestUnexploredTiered moves them.
 */
using System.Linq;
using JobMovement;
using SpatialPartitioning;
using UnityEngine;
using Xunit;
using static Robotics.Tests.Play;

namespace Robotics.Tests
{
    // S3 autonomous exploration: the octree, libOctreeCPP and the explore task chain
    public class ExplorationTests
    {
        [Fact]
        public void AgentsExploreOnTheirOwn()
        {
            var player = Simulation(3);
            player.Step(20);
            // Some cells are explored within 20 frames, and more by 400 frames later.
            int explored = OctreeUtility.explored.Count;
            Assert.True(explored > 0);
            player.Step(400);
            Assert.True(OctreeUtility.explored.Count > explored);
            var spawn = new Vector3(0, 2, -12);
            // At least one of the three agents must be more than 5 units from the spawn point.
            Assert.Contains(Enumerable.Range(0, 3), i => !Near(MovementUtility.GetPos(i), spawn, 5));

            // every simulation releases its octree when it ends, not only the first in a process
            var first = OctreeUtility.octree;
            Simulation(1);
            var second = OctreeUtility.octree;
            Scene("MainMenu");
            // Both octrees must be disposed once the main menu loads, not only the first.
            Assert.True(first.disposed && second.disposed);
        }

        [Fact]
        public void TheOctreeSubdividesAroundAnObstacleOnly()
        {
            var obstacle = new Bounds(new Vector3(-6, -6, -6), Vector3.one * 2);
            // The root is 16 units wide around the origin. The 2-unit obstacle sits in the -x, -y,
            // -z octant, and the last argument makes the deepest level 3.
            var tree = new Octree(new Bounds(Vector3.zero, Vector3.one * 16), new[] { obstacle }, 0, 3);

            int around = tree.Contains(obstacle.center);
            Assert.Equal(3, tree.GetCurrentLevel(around));
            // Every content entry is 0, the index of the only obstacle.
            Assert.Equal(new[] { 0 }, tree.GetOctantContents(around).Distinct());
            int elsewhere = tree.Contains(new Vector3(6, 6, 6));
            // The octant at (6, 6, 6) has no obstacle, so it stays at level 1 and is empty.
            Assert.Equal(1, tree.GetCurrentLevel(elsewhere));
            Assert.Empty(tree.GetOctantContents(elsewhere));
            // A ray along +z at x = y = -6 crosses the obstacle; the same ray at x = y = 6 does
            // not.
            Assert.True(tree.RayIntersect(new Ray(new Vector3(-6, -6, -20), Vector3.forward), 100));
            Assert.False(tree.RayIntersect(new Ray(new Vector3(6, 6, -20), Vector3.forward), 100));
            tree.Dispose();

            // the last octant of each level splits down to the last level too
            var corner = new Bounds(new Vector3(6, 6, 6), Vector3.one * 2);
            var deep = new Octree(new Bounds(Vector3.zero, Vector3.one * 16), new[] { corner }, 0, 3);
            Assert.Equal(3, deep.GetCurrentLevel(deep.Contains(corner.center)));
            deep.Dispose();

            // a ray through an empty tree hits nothing, one through a tree inside an obstacle hits it
            var ray = new Ray(new Vector3(6, 6, -20), Vector3.forward);
            var empty = new Octree(new Bounds(Vector3.zero, Vector3.one * 16), new Bounds[0], 0, 3);
            Assert.False(empty.RayIntersect(ray, 100));
            empty.Dispose();
            // This obstacle is 20 units wide and encloses the whole 16-unit root.
            var buried = new Octree(new Bounds(Vector3.zero, Vector3.one * 16), new[] { new Bounds(Vector3.zero, Vector3.one * 20) }, 0, 3);
            Assert.True(buried.RayIntersect(ray, 100));
            buried.Dispose();
        }

        // the exploration cell holding a point: the octant at the exploration layer, or a leaf above it
        static int Cell(Vector3 point)
        {
            var tree = OctreeUtility.octree;
            int i = 0;
            // Starts at the root, index 0, and descends while the octant lies above the
            // exploration layer and has children. The eight children of octant i sit at
            // consecutive indices from GetChildIndex(i), and First throws if none of them contains
            // the point.
            while (tree.GetCurrentLevel(i) < OctreeUtility.octManager.data.explorationLayer && tree.HasChildren(i))
                i = Enumerable.Range(tree.GetChildIndex(i), 8).First(c => tree.octantBounds[c].Contains(point));
            return i;
        }

        [Fact]
        public void ARayExploresCellsBeforeItsHitAndTheClosestUnexploredCellIsClaimedFirst()
        {
            var player = Simulation(1, frames: 1);
            var near = new Vector3(1, 6, 2);
            // Before any ray has explored, there is no unexplored cell, so the index is -1.
            Assert.Equal(-1, OctreeUtility.FindClosestUnexploredTiered(ref near).index);

            var from = new Vector3(1, 6, -14);
            // Casting from z = -14 toward +z must hit something, and the hit distance bounds the
            // exploring ray.
            Assert.True(Physics.Raycast(from, Vector3.forward, out var hit));
            var ray = new RaycastData(new Ray(from, Vector3.forward), hit.distance);
            OctreeUtility.RayExplore(ref ray, 0);

            // before lies in front of the hit at z = -6, behind lies past it at z = 6, and beside
            // is the cell that holds near.
            int before = Cell(new Vector3(1, 6, -6)), behind = Cell(new Vector3(1, 6, 6)), beside = Cell(near);
            Assert.True(OctreeUtility.explored.Contains(before));
            Assert.True(OctreeUtility.octree.bitData[before].Explored);
            // A cell past the hit is marked unexplored rather than explored.
            Assert.True(OctreeUtility.unexplored.Contains(behind));
            Assert.False(OctreeUtility.explored.Contains(behind));

            // Claiming the closest cell moves it from unexplored into limbo and returns the cell's
            // centre as the target point.
            var first = OctreeUtility.FindClosestUnexploredTiered(ref near);
            Assert.Equal(beside, first.index);
            Assert.Equal(OctreeUtility.octree.octantBounds[beside].center, first.point);
            Assert.True(OctreeUtility.limbo.Contains(beside));
            Assert.False(OctreeUtility.unexplored.Contains(beside));

            var far = new Vector3(1, 6, 30);
            while (OctreeUtility.unexplored.Count > 0) OctreeUtility.FindClosestUnexploredTiered(ref far);
            Assert.Equal(beside, OctreeUtility.FindClosestUnexploredTiered(ref near).index);
        }
    }
}

/*
 * These tests cover the jump point search of JPSComponent and agents flying to targets posted over
 * HTTP. Search subscribes to PathFoundEvent, starts FindPath, then pumps SyncedPre and FirstCycle
 * until the event delivers a path. The HTTP tests post targets, step frames until an agent
 * arrives, and then check that it moves on.
 */
using System.Collections.Generic;
using JobMovement;
using UnityEngine;
using Xunit;
using static Robotics.Tests.Play;

namespace Robotics.Tests
{
    // the JPS search of JPSComponent, driven as CreatePathTask drives it, and S5 flying to a target
    public class PathfindingTests
    {
        static List<Vector3> Search(Vector3 start, Vector3 end)
        {
            var jps = Object.FindObjectOfType<JPSComponent>();
            List<Vector3> path = null;
            jps.PathFoundEvent += p => path = p;
            jps.FindPath(ref start, ref end);
            // Pumps at most 500 cycles. If the event never fires, the result stays null.
            for (int i = 0; i < 500 && path == null; i++)
            {
                jps.SyncedPre();
                jps.FirstCycle();
            }
            return path;
        }

        [Fact]
        public void TheSearchFindsAPathAroundTheWall()
        {
            Simulation(1);
            Vector3 start = new Vector3(0, 3, -10), end = new Vector3(0, 3, 10);
            var path = Search(start, end);
            // The path begins exactly at start and ends exactly at end.
            Assert.Equal(start, path[0]);
            Assert.Equal(end, path[path.Count - 1]);
            int walls = LayerMask.GetMask("StaticBG");
            for (int i = 1; i < path.Count; i++)
                Assert.False(Physics.Raycast(path[i - 1], path[i] - path[i - 1], out _, Vector3.Distance(path[i - 1], path[i]), walls));
        }

        [Fact]
        public void AnEnclosedTargetGivesAnEmptyPath()
        {
            Simulation(1);
            var path = Search(new Vector3(0, 3, -10), new Vector3(-9, 5, 8));
            Assert.NotNull(path);
            // An unreachable target gives an empty list, not null.
            Assert.Empty(path);
        }

        [Fact]
        public void APostedTargetIsFlownToAroundTheWall()
        {
            var player = Simulation(2);
            var target = new Vector3(3, 3, 8);
            var (status, body) = Post(player, "/Vehicle/Position/XYZ/Single", "{\"Id\":0,\"X\":3,\"Y\":3,\"Z\":8}");
            Assert.Equal(200, status);
            // Steps until agent 0 is within 1 unit of the target, for at most 1500 frames, then
            // lets it settle for 20 more.
            for (int i = 0; i < 1500 && !Near(MovementUtility.GetPos(0), target, 1); i++) player.Step();
            player.Step(20);
            Assert.True(Near(MovementUtility.GetPos(0), target, 1.5f), MovementUtility.GetPos(0).ToString());
            // The position reported by GET must agree with the simulated one within 0.5.
            var at = Position(Json(Get(player, "/Vehicle/Position/XYZ/index=0").body));
            Assert.True(Near(at, MovementUtility.GetPos(0), 0.5f), at.ToString());
            // With two agents, id 7 matches no agent and is rejected with 422.
            Assert.Equal(422, Post(player, "/Vehicle/Position/XYZ/Single", "{\"Id\":7,\"X\":3,\"Y\":3,\"Z\":8}").status);

            // then it explores on
            player.Step(500);
            // After 500 more frames, the agent has moved more than 3 units away from the target.
            Assert.False(Near(MovementUtility.GetPos(0), target, 3));
        }

        [Fact]
        public void TargetsPostedTogetherAreEachFlownToAndExploredOnFrom()
        {
            var player = Simulation(2, 30);
            // both on the spawn side: a path behind the Wall can hold agent 1 at its face until no cell is left to explore
            Vector3 near = new Vector3(0, 3, -6), far = new Vector3(-12, 3, -14);
            Post(player, "/Vehicle/Position/XYZ/Multi", "{\"positions\":[{\"Id\":0,\"X\":0,\"Y\":3,\"Z\":-6},{\"Id\":1,\"X\":-12,\"Y\":3,\"Z\":-14}]}");
            // Waits for agent 1 to reach the far target, then checks that both agents have left
            // their targets 500 frames later.
            for (int i = 0; i < 1500 && !Near(MovementUtility.GetPos(1), far, 1.5f); i++) player.Step();
            Assert.True(Near(MovementUtility.GetPos(1), far, 1.5f), MovementUtility.GetPos(1).ToString());
            player.Step(500);
            Assert.False(Near(MovementUtility.GetPos(0), near, 3));
            Assert.False(Near(MovementUtility.GetPos(1), far, 3));
        }
    }
}

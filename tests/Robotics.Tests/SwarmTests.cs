using System.Linq;
using System.Reflection;
using JobMovement;
using UnityEngine;
using Xunit;
using static Robotics.Tests.Play;

namespace Robotics.Tests
{
    // S2 swarm tick, S9 collision steering
    public class SwarmTests
    {
        [Fact]
        public void ManagersRunInPriorityOrderAndMotionIntegratesUnderTheSpeedLimit()
        {
            var player = Frozen(new Vector3(0, 4, -10), new Vector3(5, 4, -10), new Vector3(-5, 4, -10));
            // The managers array is private, so reflection reads it; comparing it with its own
            // ordering by Priority means it must already be sorted ascending.
            var managers = (IBaseManager[])typeof(ManagerManager).GetField("managers", BindingFlags.Instance | BindingFlags.NonPublic)
                .GetValue(Object.FindObjectOfType<ManagerManager>());
            Assert.Equal(managers.OrderBy(m => m.Priority), managers);
            Assert.IsType<MovementManager>(managers[0]);

            // Single also fails if no agent, or more than one, has movement ID 1.
            var agent = Object.FindObjectsOfType<PathMovement>().Single(p => p.movementID == 1);
            float height = MovementUtility.GetPos(1).y;
            for (int i = 0; i < 30; i++)
            {
                MovementUtility.SetAcc(1, Vector3.up * 5);
                player.Step();
            }
            Assert.True(MovementUtility.GetPos(1).y > height + 2);
            // The small margin over 8 leaves room for float rounding when the speed is clamped.
            Assert.True(MovementUtility.GetVel(1).magnitude <= 8.001f);
            // After a step the transform must match the position in the movement data exactly.
            Assert.Equal(MovementUtility.GetPos(1), agent.transform.position);

            // with no acceleration applied, drag slows it frame by frame
            for (int i = 0; i < 3; i++)
            {
                float speed = MovementUtility.GetVel(1).magnitude;
                player.Step();
                Assert.True(MovementUtility.GetVel(1).magnitude < speed);
            }

            // a second manager leaves the first one's movement data alone, also when it goes
            var second = new GameObject("SecondMovementManager").AddComponent<MovementManager>();
            // Stepping with the second manager alive and again after it is destroyed shows that
            // neither event resets agent 1's data.
            player.Step();
            Object.Destroy(second.gameObject);
            player.Step();
            MovementUtility.SetAcc(1, Vector3.up * 5);
            height = MovementUtility.GetPos(1).y;
            player.Step();
            Assert.True(MovementUtility.GetPos(1).y > height);
        }

        [Fact]
        public void AnAgentHeadingIntoAWallOrANeighbourIsTurnedAway()
        {
            var player = Simulation(1);
            var agent = Object.FindObjectOfType<SteeringComponent>().transform;
            var pos = new Vector3(0, 4, -3);
            agent.position = pos;
            // The transform and the movement data are set together so they start out agreeing.
            MovementUtility.SetPos(0, pos);
            MovementUtility.SetVel(0, new Vector3(0, 0, 5));
            MovementUtility.SetIsMoving(0, true);
            MovementUtility.SetAcc(0, new Vector3(0, 0, 2));
            player.Step();
            // without steering the velocity would come to 4.25 + 2 along z
            Assert.InRange(MovementUtility.GetVel(0).z, 5.2f, 5.3f);

            // agent 0 flies at agent 1, 2 m ahead in open space
            player = Frozen(new Vector3(0, 4, -14), new Vector3(0, 4, -12));
            MovementUtility.SetVel(0, new Vector3(0, 0, 5));
            MovementUtility.SetIsMoving(0, true);
            MovementUtility.SetAcc(0, new Vector3(0, 0, 2));
            player.Step();
            // without steering the velocity would come to 4.25 + 2 along z; it is turned straight back from agent 1
            Vector3 velocity = MovementUtility.GetVel(0);
            // Near requires x and y to stay within 1e-3 of zero, so steering may change only z.
            Assert.True(velocity.z < 6 && Near(velocity, new Vector3(0, 0, velocity.z), 1e-3f), velocity.ToString());
        }
    }
}

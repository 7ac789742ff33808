/*
 * Drives agent selection and bounding-volume drawing through the player's Run commands (mouse,
 * press, release, key, keyup, click, choose, show) and checks the renderer state and UI text that
 * result. Agents are frozen in a row at z = -12, and world points are turned into screen points
 * through Camera.main.
 */
using System.Linq;
using JobMovement;
using UnityEngine;
using Xunit;
using static Robotics.Tests.Play;

namespace Robotics.Tests
{
    // S10 agent selection, S11 bounding volumes
    public class SelectionTests
    {
        /// <summary>
        /// Moves the pointer without pressing, for use in drags.
        /// </summary>
        static void Mouse(RoboticsPlayer.Player player, Vector3 screen) => player.Run($"mouse {screen.x} {screen.y}");

        [Fact]
        public void AgentsAreSelectedByClickBoxAndGroupAndTheSelectedOneIsDescribed()
        {
            var player = Frozen(new Vector3(0, 3, -12), new Vector3(3, 3, -12), new Vector3(-3, 3, -12));
            var renderers = AgentToRenderers.Instance;
            // Clicking agent 1's position selects only agent 1 and swaps its material for the
            // highlight material.
            Click(player, Screen(new Vector3(3, 3, -12)));
            Assert.Equal(new[] { 1 }, renderers.selectedAgents);
            Assert.Same(renderers.highlightMat, renderers.GetAgentRenderer(1).material);
            // Thirty frames run before the info text is read through show.
            player.Step(30);
            Assert.Contains("text txtAgentPosition: Position: (3.00, 3.00, -12.00)", player.Run("show"));
            Assert.Contains("text txtAgentVelocity: Velocity: 0.00", player.Run("show"));

            // With LeftControl held, a drag from (-1.5,1) to (4.5,5) encloses agents 0 and 1 at x
            // = 0 and x = 3, but not agent 2 at x = -3.
            player.Run("key LeftControl");
            Mouse(player, Screen(new Vector3(-1.5f, 1, -12)));
            player.Run("press 0");
            Mouse(player, Screen(new Vector3(4.5f, 5, -12)));
            player.Run("release 0");
            Assert.Equal(new[] { 0, 1 }, renderers.selectedAgents.OrderBy(i => i));
            // G is pressed while LeftControl is still held, and groups the current selection.
            player.Run("key G");
            player.Run("keyup G");
            player.Run("keyup LeftControl");
            Assert.Equal(new[] { 0, 1 }, renderers.groupedAgents.OrderBy(i => i));

            player.Run("click btnAllAgents");
            player.Run("click 2");
            Assert.Equal(new[] { 2 }, renderers.selectedAgents);
            player.Run("click btnSelectGroup");
            Assert.Equal(new[] { 0, 1 }, renderers.selectedAgents.OrderBy(i => i));
            player.Run("click btnAgentsByJob");
            Assert.Contains("text TaskGroup(Clone): Explore Chain", player.Run("show"));
        }

        [Fact]
        public void AVolumeIsDrawnOnTheFloorRaisedAndTagged()
        {
            var player = Frozen(new Vector3(0, 3, -12));
            // A drag between two fixed screen points with LeftAlt held draws the volume; the click
            // that follows sets its height, after which scale y is 2 and centre y is 1, so it
            // stands on the floor.
            player.Run("key LeftAlt");
            player.Run("mouse 900 200");
            player.Run("press 0");
            player.Run("mouse 1100 260");
            player.Run("release 0");
            player.Run("keyup LeftAlt");
            Click(player, new Vector3(1100, 460, 0));
            var volume = Object.FindObjectOfType<BoundingVolume>();
            Assert.Equal(2, volume.transform.localScale.y, 3);
            Assert.True(volume.transform.localScale.x > 1 && volume.transform.localScale.z > 1);
            Assert.Equal(1, volume.transform.position.y, 3);

            // Button 1 on the volume's screen position, then option 1 of ddVolumeTag, gives the
            // tag Danger.
            Click(player, Screen(volume.transform.position), 1);
            player.Run("choose ddVolumeTag 1");
            Assert.Equal("Danger", volume.tag);
        }
    }
}

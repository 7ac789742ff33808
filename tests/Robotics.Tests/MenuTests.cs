/*
 * These tests cover the main menu and the in-simulation camera and pause menu, all driven through
 * Player commands. One test also steps Engine directly to compare camera turns at two frame
 * lengths.
 */
using System.Linq;
using JobMovement;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Robotics.Tests.Play;

namespace Robotics.Tests
{
    // S1 main menu, S12 fly camera and menus
    public class MenuTests
    {
        // the origin's fields read the same where numbers take a decimal comma
        [Fact]
        public void StartSpawnsTheChosenNumberOfAgentsAtTheGivenOrigin() => InCommaCulture(() =>
        {
            var player = Scene("MainMenu");
            player.Run("slide sldAgentCount 5");
            // Text that is not a number leaves the slider's count of 5 in place.
            player.Run("type inpAgentCount many");
            Assert.Equal(5, AgentSpawn.spawnCount);
            player.Run("type inpAgentCount 4");
            // an origin that is not a number keeps the menu
            player.Run("type inpLatitude north");
            player.Run("click btnStart");
            // With the latitude not a number, Start does not bring up the loading panel.
            Assert.Null(GameObject.Find("pnlLoading"));
            player.Run("type inpLatitude 10.5");
            player.Run("click btnStart");
            player.Step(3);

            var ids = Object.FindObjectsOfType<AgentIdComponent>().Select(a => a.compId).OrderBy(i => i);
            // Four agents spawn, with ids 0 to 3.
            Assert.Equal(new[] { 0, 1, 2, 3 }, ids);
            Assert.Equal(10.5f, GPSUtility.Origin.lat);
            // The longitude field, left untouched, yields -86.9212.
            Assert.Equal(-86.9212f, GPSUtility.Origin.lon);
        });

        [Fact]
        public void CameraFliesAndThePauseMenuChangesItsModesAndReturnsToTheMainMenu()
        {
            var player = Simulation(2);
            var rig = GameObject.Find("CameraRig").transform;
            Vector3 start = rig.position;
            player.Run("key W");
            player.Step(10);
            player.Run("keyup W");
            // Holding W for 10 frames moves the rig forward along +z.
            Assert.True(rig.position.z > start.z + 1);
            // the player steps at 20 ms a frame
            player.Step(100);
            Assert.Contains("gui 20.0 ms (50 fps)", player.Run("show"));

            // a right-drag turns the camera as far at twice the frame rate
            float Turn(float frame)
            {
                Vector3 before = rig.forward;
                Engine.SetMousePosition(new Vector3(900, 500, 0));
                Engine.Step(frame);
                Engine.SetMouseButton(1, true);
                // Six moves of 20 px each, 120 px in all, with the right button held.
                for (int i = 1; i <= 6; i++)
                {
                    Engine.SetMousePosition(new Vector3(900 + 20 * i, 500, 0));
                    Engine.Step(frame);
                }
                Engine.SetMouseButton(1, false);
                Engine.Step(frame);
                // The angle comes from the arc cosine of the dot product of the two forward
                // vectors. Clamping to [-1, 1] keeps rounding from giving NaN.
                return (float)System.Math.Acos(Mathf.Clamp(Vector3.Dot(before, rig.forward), -1, 1)) * Mathf.Rad2Deg;
            }
            float turned = Turn(0.02f);
            Assert.True(turned > 1, turned.ToString());
            // Halving the frame length must give the same turn to one decimal, so the turn follows
            // mouse travel rather than frame time.
            Assert.Equal(turned, Turn(0.01f), 1);

            player.Run("key P");
            player.Run("keyup P");
            player.Run("click btnCameraSettings");
            // Options 3 and 1 select Roll rotation and Orthogonal movement.
            player.Run("choose ddCameraRotation 3");
            player.Run("choose ddCameraMovement 1");
            var controls = rig.GetComponent<FPSControls>().controlSettings;
            Assert.Equal(CamRotType.Roll, controls.rotType);
            Assert.Equal(CamMoveType.Orthogonal, controls.moveType);

            var side = GameObject.Find("pnlSideMenu").transform;
            player.Run("click btnSideMenu");
            // Opening the side menu moves its panel to x = -200.
            Assert.Equal(-200, side.position.x, 3);

            player.Run("click btnCloseCamera");
            player.Run("click btnMainMenu");
            player.Run("click btnReturn");
            player.Step();
            Assert.NotNull(GameObject.Find("btnStart"));
            // Returning to the main menu removes the camera rig.
            Assert.Null(GameObject.Find("CameraRig"));
        }
    }
}

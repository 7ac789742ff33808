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
        [Fact]
        public void StartSpawnsTheChosenNumberOfAgentsAtTheGivenOrigin()
        {
            var player = Scene("MainMenu");
            player.Run("slide sldAgentCount 5");
            player.Run("type inpAgentCount many");
            Assert.Equal(5, AgentSpawn.spawnCount);
            player.Run("type inpAgentCount 4");
            player.Run("type inpLatitude 10.5");
            player.Run("click btnStart");
            player.Step(3);

            var ids = Object.FindObjectsOfType<AgentIdComponent>().Select(a => a.compId).OrderBy(i => i);
            Assert.Equal(new[] { 0, 1, 2, 3 }, ids);
            Assert.Equal(10.5f, GPSUtility.Origin.lat);
            Assert.Equal(-86.9212f, GPSUtility.Origin.lon);
        }

        [Fact]
        public void CameraFliesAndThePauseMenuChangesItsModesAndReturnsToTheMainMenu()
        {
            var player = Simulation(2);
            var rig = GameObject.Find("CameraRig").transform;
            Vector3 start = rig.position;
            player.Run("key W");
            player.Step(10);
            player.Run("keyup W");
            Assert.True(rig.position.z > start.z + 1);
            // the player steps at 20 ms a frame
            player.Step(100);
            Assert.Contains("gui 20.0 ms (50 fps)", player.Run("show"));

            player.Run("key P");
            player.Run("keyup P");
            player.Run("click btnCameraSettings");
            player.Run("choose ddCameraRotation 3");
            player.Run("choose ddCameraMovement 1");
            var controls = rig.GetComponent<FPSControls>().controlSettings;
            Assert.Equal(CamRotType.Roll, controls.rotType);
            Assert.Equal(CamMoveType.Orthogonal, controls.moveType);

            var side = GameObject.Find("pnlSideMenu").transform;
            player.Run("click btnSideMenu");
            Assert.Equal(-200, side.position.x, 3);

            player.Run("click btnCloseCamera");
            player.Run("click btnMainMenu");
            player.Run("click btnReturn");
            player.Step();
            Assert.NotNull(GameObject.Find("btnStart"));
            Assert.Null(GameObject.Find("CameraRig"));
        }
    }
}

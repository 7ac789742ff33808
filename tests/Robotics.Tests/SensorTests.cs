/*
 * Runs a one-agent simulation for 100 frames with console output captured, then checks the lidar
 * capture rig, how often the sensor reports appear in the log, the visualizer's registry of
 * captures, and the behaviour of the persistent and per-frame point-cloud managers.
 */
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using PointCloud;
using UnityEngine;
using Xunit;
using static Robotics.Tests.Play;

namespace Robotics.Tests
{
    // S13 sensors through the stand-in renderer
    public class SensorTests
    {
        [Fact]
        public void TheLidarRigCapturesAndTheSensorBusReportsAtTheSensorsRate()
        {
            string log = Log(() => Simulation(1).Step(100));
            var capture = Object.FindObjectOfType<CaptureLidar>();
            Assert.Equal(4, capture.cams.Length);
            // Every render texture is 495 pixels wide, and camera 2 renders into texture 2.
            Assert.All(capture.rts, rt => Assert.Equal(495, rt.width));
            Assert.Same(capture.rts[2], capture.cams[2].targetTexture);
            // Camera 1 faces along +x.
            Assert.Equal(1, capture.cams[1].transform.forward.x, 3);

            // 2 Hz for two seconds, one report a period
            var reports = Regex.Matches(log, "CaptureLidar:" + capture.id + " sending message. TS: (.*)").Select(m => m.Groups[1].Value).ToList();
            Assert.InRange(reports.Count, 3, 4);
            Assert.Equal(reports.Count, reports.Distinct().Count());

            // lidarsDict is a private field, and the capture must be registered under its own id.
            var lidars = (IDictionary)typeof(LidarVisualizer).GetField("lidarsDict", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(LidarVisualizer.Instance);
            Assert.Same(capture, lidars[capture.id]);
            // a persistent point keeps its scale when its colour or position changes
            var persistent = PointCloudManager_Persistent.Instance;
            persistent.AddCapacity(1);
            persistent.SetPointScale(0, Vector3.one);
            persistent.SetPointColor(0, Color.red);
            persistent.SetPointPos(0, Vector3.up);
            Assert.Equal(Vector3.one, persistent.Points[0].scale);

            // a frame's points are drawn by every camera that renders the frame
            var perFrame = PointCloudManager_PerFrame.Instance;
            var point = new Point { pos = Vector3.up, scale = Vector3.one };
            perFrame.AddPoint(ref point);
            capture.cams[0].Render();
            capture.cams[1].Render();
            // After two cameras render, exactly one point is held, the one that was added.
            Assert.Single(perFrame.Points);
        }
    }
}

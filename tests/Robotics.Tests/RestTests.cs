/*
 * Exercises the simulation's REST routes through Play's Get and Post, with most tests starting
 * from a Frozen scene so agent positions are known exactly. It covers the index page and obstacle
 * bounds, XYZ and LLA positions, rotations, neighbour visibility, lidar, JPEG camera images, and
 * posted positions turning into move tasks. Answers are parsed with Play.Json, and indices past
 * the last agent or reversed ranges answer 422.
 */
using System.Globalization;
using System.Linq;
using System.Text.Json;
using JobMovement;
using RoboticsPlayer;
using UnityEngine;
using Xunit;
using static Robotics.Tests.Play;

namespace Robotics.Tests
{
    // S4 REST reads, S5 REST commands, S6 lidar, S7 cameras, S8 neighbours: one test per route family
    public class RestTests
    {
        [Fact]
        public void IndexPageAndObstacleBounds()
        {
            // The scene is expected to report three obstacles, the first centred at y = 4 with an
            // x extent of 6.
            var player = Frozen(Vector3.zero);
            Assert.Contains("Api Server Running", Get(player, "/").body);
            var bounds = Json(Get(player, "/Obstacles/Bounds").body);
            Assert.Equal(3, bounds.GetArrayLength());
            Assert.Equal(4, bounds[0].GetProperty("center").GetProperty("y").GetSingle());
            Assert.Equal(6, bounds[0].GetProperty("extents").GetProperty("x").GetSingle());
        }

        [Fact]
        public void PositionsInWorldCoordinates()
        {
            // index=1 is agent 1 at (4,5,6), so y reads 5; startIndex=1&endIndex=2 is inclusive,
            // giving x values 4 and 7.
            var player = Frozen(new Vector3(1, 2, 3), new Vector3(4, 5, 6), new Vector3(7, 8, 9));
            var one = Json(Get(player, "/Vehicle/Position/XYZ/index=1").body);
            Assert.Equal(1, one.GetProperty("id").GetInt32());
            Assert.Equal(5, one.GetProperty("y").GetSingle());
            var range = Json(Get(player, "/Vehicle/Position/XYZ/startIndex=1&endIndex=2").body);
            Assert.Equal(new[] { 4f, 7f }, range.EnumerateArray().Select(p => p.GetProperty("x").GetSingle()));
            Assert.Equal(3, Json(Get(player, "/Vehicle/Position/XYZ/All").body).GetArrayLength());
            Assert.Equal(3, Json(Get(player, "/Vehicle/Position/Length").body).GetProperty("length").GetInt32());

            // With three agents, index 3 is one past the last; the body is the JSON string "Index
            // out of range".
            Assert.Equal((422, "\"Index out of range\""), Get(player, "/Vehicle/Position/XYZ/index=3"));
            Assert.Equal(422, Get(player, "/Vehicle/Position/XYZ/startIndex=2&endIndex=1").status);
        }

        [Fact]
        public void PositionsInLatitudeLongitudeAltitude()
        {
            // The GPS origin, lat 40, lon -86, alt 180, is set before the scene is loaded.
            GPSUtility.Init(new GPSUtility.LatLongAltData(40, -86, 180));
            var player = Frozen(new Vector3(10, 2, -20), new Vector3(0, 5, 0));
            // x = z = 0 is the origin, the altitude the origin's and the height
            var data = Json(Get(player, "/Vehicle/Position/LLA/index=1").body).GetProperty("data");
            // Agent 1 at (0,5,0) therefore reads 40, -86 and 180 + 5 = 185.
            Assert.Equal(40, data.GetProperty("lat").GetSingle());
            Assert.Equal(-86, data.GetProperty("lon").GetSingle());
            Assert.Equal(185, data.GetProperty("alt").GetSingle());
            // The range 0..1 is inclusive and covers both agents.
            Assert.Equal(2, Json(Get(player, "/Vehicle/Position/LLA/startIndex=0&endIndex=1").body).GetArrayLength());
            Assert.Equal(2, Json(Get(player, "/Vehicle/Position/LLA/All").body).GetArrayLength());

            // what a vehicle reads, posted back, is where it is
            string read = Json(Get(player, "/Vehicle/Position/LLA/index=0").body).GetProperty("data").GetRawText();
            // Agent 0 is at (10,2,-20); its LLA reading is posted back as-is and must convert to
            // within 0.5 m of that position.
            var at = Position(Json(Post(player, "/Vehicle/Position/LLA/Single", "{\"Id\":0,\"Data\":" + read + "}").body));
            Assert.True(Near(at, new Vector3(10, 2, -20), 0.5f), at.ToString());
        }

        [Fact]
        public void Rotations()
        {
            var player = Frozen(Vector3.zero, new Vector3(0, 4, -5));
            // The velocity is set after freezing, and one frame runs so the rotation can follow
            // it.
            MovementUtility.SetVel(1, new Vector3(5, 0, 0));
            player.Step();
            // an agent turns towards its velocity
            var one = Json(Get(player, "/Vehicle/Rotation/index=1").body);
            var rotation = new Quaternion(one.GetProperty("x").GetSingle(), one.GetProperty("y").GetSingle(), one.GetProperty("z").GetSingle(), one.GetProperty("w").GetSingle());
            // The rotated forward axis must point mostly along +x, the velocity's direction: a
            // cosine above 0.9 allows roughly 25 degrees of error.
            Assert.True(Vector3.Dot(rotation * Vector3.forward, Vector3.right) > 0.9f, rotation.ToString());
            Assert.Equal(2, Json(Get(player, "/Vehicle/Rotation/startIndex=0&endIndex=1").body).GetArrayLength());
            Assert.Equal(2, Json(Get(player, "/Vehicle/Rotation/All").body).GetArrayLength());
            Assert.Equal(2, Json(Get(player, "/Vehicle/Rotation/Length").body).GetProperty("length").GetInt32());
            // With two agents, index 2 is past the end.
            Assert.Equal(422, Get(player, "/Vehicle/Rotation/index=2").status);
        }

        [Fact]
        public void NeighboursSeeEachOtherUnlessAnObstacleIsBetween()
        {
            // Agents 0 and 1 are at z = -5 and z = 5; agent 2 is 5 m to the side of agent 0.
            var player = Frozen(new Vector3(0, 4, -5), new Vector3(0, 4, 5), new Vector3(5, 4, -5));
            var all = Json(Get(player, "/Vehicle/Neighbors/All").body);
            // Row a's bits array holds one flag per agent, and bits[b] says whether agent a sees
            // agent b.
            bool Sees(int a, int b) => all[a].GetProperty("bits")[b].GetBoolean();
            Assert.False(Sees(0, 1));
            Assert.True(Sees(0, 2));
            Assert.False(Sees(2, 1));
            var one = Json(Get(player, "/Vehicle/Neighbors/index=1").body).GetProperty("bits");
            // Agent 1's row has only its own bit set, so it sees neither other agent.
            Assert.Equal(new[] { false, true, false }, one.EnumerateArray().Select(b => b.GetBoolean()));
        }

        [Fact]
        public void LidarGivesTheVehiclesDistancesAtTheRequestedCount()
        {
            // Agent 1 is the one measured; agent 0 is placed 30 m away.
            var player = Frozen(new Vector3(30, 4, -30), new Vector3(0, 4, -5));
            var (status, body) = Get(player, "/Vehicle/Lidar/id=1&rays=36&range=50");
            Assert.Equal(200, status);
            // A distance may arrive as a JSON number or as a string, since JSON numbers cannot
            // hold Infinity; strings are parsed with the invariant culture.
            var distances = Json(body).EnumerateArray().Select(d => d.ValueKind == JsonValueKind.Number ? d.GetSingle() : float.Parse(d.GetString(), CultureInfo.InvariantCulture)).ToArray();
            Assert.Equal(36, distances.Length);
            // ray 9 points along +z, at the wall 4 m away
            Assert.Equal(4, distances[9], 3);
            // a miss reads Infinity, and a hit beside it its own distance
            Assert.Contains(Enumerable.Range(1, 35), i => float.IsPositiveInfinity(distances[i - 1]) && float.IsFinite(distances[i]));
            Assert.DoesNotContain(distances, float.IsNaN);
            // The ray count follows the query: rays=18 returns 18 distances.
            Assert.Equal(18, Json(Get(player, "/Vehicle/Lidar/id=1&rays=18&range=50").body).GetArrayLength());
        }

        [Fact]
        public void CamerasAnswerWithJpegImages()
        {
            var player = Frozen(Vector3.zero, Vector3.one);
            // A separate client, because images are read as raw bytes; frames are stepped until
            // the download completes, with no round limit.
            var http = new System.Net.Http.HttpClient { BaseAddress = new System.Uri("http://localhost:1234") };
            byte[] Image(string path)
            {
                var image = http.GetByteArrayAsync(path);
                while (!image.IsCompleted) player.Step();
                // Each image must begin with the JPEG start-of-image marker, FF D8.
                Assert.Equal(new byte[] { 0xFF, 0xD8 }, image.Result.Take(2));
                return image.Result;
            }
            // The default route only has to return a JPEG; its size is not checked.
            Image("/Vehicle/Camera");
            Assert.Equal((64, 48), FrameSize(Image("/Vehicle/Camera/id=1&width=64&height=48")));
            Assert.Equal((32, 16), FrameSize(Image("/Vehicle/Camera/id=0&width=32&height=16")));
        }

        // width and height from the JPEG's start-of-frame segment
        static (int, int) FrameSize(byte[] jpeg)
        {
            // Starts just past FF D8, where jpeg[i] is FF and jpeg[i+1] is the marker type. Each
            // segment that is not SOF0 (C0) or SOF2 (C2) is skipped by 2 marker bytes plus its
            // big-endian length at i+2..i+3, a length that counts itself but not the marker.
            int i = 2;
            while (jpeg[i + 1] != 0xC0 && jpeg[i + 1] != 0xC2) i += 2 + (jpeg[i + 2] << 8 | jpeg[i + 3]);
            // In the SOF segment, after the marker (2 bytes), length (2) and precision (1), the
            // height is at i+5..i+6 and the width at i+7..i+8, returned as (width, height); for
            // example, 00 30 at i+5 gives a height of 48.
            return (jpeg[i + 7] << 8 | jpeg[i + 8], jpeg[i + 5] << 8 | jpeg[i + 6]);
        }

        [Fact]
        public void PostedPositionsBecomeMoveTasks()
        {
            // Origin 40, -86, 180, with agents at the origin and at (1,1,1).
            GPSUtility.Init(new GPSUtility.LatLongAltData(40, -86, 180));
            var player = Frozen(Vector3.zero, Vector3.one);
            var multi = Post(player, "/Vehicle/Position/XYZ/Multi", "{\"positions\":[{\"Id\":0,\"X\":1,\"Y\":2,\"Z\":3},{\"Id\":1,\"X\":4,\"Y\":5,\"Z\":6}]}");
            // 202 with the body "Success" means the moves are queued; one frame later each agent's
            // current task is a MoveToLocationTask.
            Assert.Equal((202, "\"Success\""), multi);
            player.Step();
            Assert.IsType<MoveToLocationTask>(TaskUtility.GetAgent(0).CurrentTask);
            Assert.IsType<MoveToLocationTask>(TaskUtility.GetAgent(1).CurrentTask);

            var lla = new GPSUtility.LatLongAltData(40.0001f, -86.0001f, 190);
            var single = Json(Post(player, "/Vehicle/Position/LLA/Single", "{\"Id\":1,\"Data\":{\"lat\":40.0001,\"lon\":-86.0001,\"alt\":190}}").body);
            // x is checked against GPSUtility's own conversion of the same point, and y is 190 -
            // 180 = 10.
            Assert.Equal(GPSUtility.LatLongAltToXYZ(lla, GPSUtility.Origin).x, single.GetProperty("x").GetSingle());
            Assert.Equal(10, single.GetProperty("y").GetSingle());
            // a hundredth of a degree north and west of an origin at 40 degrees latitude lies 1110.35 m north and 853.94 m west
            var hundredth = Position(Json(Post(player, "/Vehicle/Position/LLA/Single", "{\"Id\":1,\"Data\":{\"lat\":40.01,\"lon\":-86.01,\"alt\":190}}").body));
            // In the expected vector, west is -x and north is +z, and an altitude of 190 m lies 10
            // m above the origin.
            Assert.True(Near(hundredth, new Vector3(-853.94f, 10, 1110.35f), 0.5f), hundredth.ToString());
            Assert.Equal(202, Post(player, "/Vehicle/Position/LLA/Multi", "{\"positions\":[{\"Id\":0,\"Data\":{\"lat\":40,\"lon\":-86,\"alt\":185}}]}").status);
            // Only ids 0 and 1 exist, so id 5 answers 422.
            Assert.Equal(422, Post(player, "/Vehicle/Position/LLA/Single", "{\"Id\":5,\"Data\":{\"lat\":40,\"lon\":-86,\"alt\":185}}").status);

            // an agent sent on once it is idle keeps that move when other work is queued after
            Post(player, "/Vehicle/Position/XYZ/Single", "{\"Id\":0,\"X\":0,\"Y\":1,\"Z\":0}");
            // Up to 500 frames for agent 0 to finish its move and go idle.
            for (int i = 0; i < 500 && TaskUtility.GetAgent(0).IsActive; i++) player.Step();
            Assert.False(TaskUtility.GetAgent(0).IsActive);
            Post(player, "/Vehicle/Position/XYZ/Single", "{\"Id\":0,\"X\":2,\"Y\":1,\"Z\":0}");
            player.Step();
            // The ExploreTask is queued after the new move and must not displace it two frames
            // later.
            TaskUtility.EnqueueTask(new ExploreTask(80));
            player.Step(2);
            Assert.IsType<MoveToLocationTask>(TaskUtility.GetAgent(0).CurrentTask);
        }
    }
}

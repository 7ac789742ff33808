/*
 * Builds in-process test fixtures around the player. Scene deletes the previous temporary data
 * folder, makes a new one holding a copy of Nodes.json from the source assets, loads the named
 * scene and steps it; Simulation and Frozen add an agent count and pinned agent positions on top
 * of that. The remaining helpers drive a player through its Run commands, capture console output,
 * switch the number culture, and send HTTP requests to the server on localhost port 1234 while
 * stepping frames so it can answer. The data folder path is static state shared by every test,
 * which is why the assembly attribute turns off parallel test runs, and the last folder is removed
 * when the process exits.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using RoboticsPlayer;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Robotics.Tests
{
    // the player in-process: a fresh engine on a scene, with a data folder of its own
    static class Play
    {
        /// <summary>
        /// Resolved once during static initialisation; if no ancestor directory holds the assets,
        /// the throw makes Play fail to initialise and every test that uses it fails.
        /// </summary>
        static readonly string Assets = FindAssets();
        static readonly HttpClient http = new HttpClient { BaseAddress = new Uri("http://localhost:1234") };

        /// <summary>
        /// At process exit the engine is reset and only the last scene's data folder is deleted,
        /// because each earlier folder was already deleted by Scene.
        /// </summary>
        static Play() => AppDomain.CurrentDomain.ProcessExit += (s, e) =>
        {
            Engine.Reset();
            if (data != null) Directory.Delete(data, true);
        };

        static string FindAssets()
        {
            // Walks upward from the test binary's directory until one contains
            // src/Assets/JSON/Nodes.json, so the lookup works at any depth of build output.
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
                if (File.Exists(Path.Combine(dir.FullName, "src", "Assets", "JSON", "Nodes.json")))
                    return Path.Combine(dir.FullName, "src", "Assets");
            throw new DirectoryNotFoundException("src/Assets");
        }

        static string data;

        public static Player Scene(string scene, int frames = 2)
        {
            // Only one data folder exists at a time: the previous test's folder is removed before
            // the next is made.
            if (data != null) Directory.Delete(data, true);
            data = Directory.CreateTempSubdirectory("robotics").FullName;
            Directory.CreateDirectory(Path.Combine(data, "JSON"));
            // Nodes.json is the only asset copied into the fresh folder, and it is copied before
            // the Player is constructed on that folder.
            File.Copy(Path.Combine(Assets, "JSON", "Nodes.json"), Path.Combine(data, "JSON", "Nodes.json"));
            var player = new Player(data);
            player.Load(scene);
            // Two frames by default run after loading, before the caller inspects the scene.
            player.Step(frames);
            return player;
        }

        public static Player Simulation(int agents, int frames = 2)
        {
            // spawnCount is static, so it has to be set before the scene loads, and it stays at
            // this value for any later scene.
            AgentSpawn.spawnCount = agents;
            return Scene("BlankToLoad", frames);
        }

        // a simulation whose agents are held still at the given positions
        public static Player Frozen(params Vector3[] positions)
        {
            var player = Simulation(positions.Length);
            // TaskUtility is initialised first; then agent i gets positions[i] with zero velocity
            // and zero acceleration, so Frozen(a, b) pins agent 0 at a and agent 1 at b.
            TaskUtility.Init();
            for (int i = 0; i < positions.Length; i++)
            {
                JobMovement.MovementUtility.SetPos(i, positions[i]);
                JobMovement.MovementUtility.SetVel(i, Vector3.zero);
                JobMovement.MovementUtility.SetAcc(i, Vector3.zero);
            }
            // Two further frames run with the pinned values before the player is returned.
            player.Step(2);
            return player;
        }

        public static Vector3 Screen(Vector3 world) => Camera.main.WorldToScreenPoint(world);

        // the pointer to a screen point, then a click of the mouse button
        public static void Click(Player player, Vector3 screen, int button = 0)
        {
            // The pointer moves before the press and release, so both land on the same screen
            // point.
            player.Run($"mouse {screen.x} {screen.y}");
            player.Run("press " + button);
            player.Run("release " + button);
        }

        public static T Find<T>(string name) => GameObject.Find(name).GetComponent<T>();

        // what the code logs while the action runs
        public static string Log(Action action)
        {
            // Console.Out is restored in finally even when the action throws, so a failing action
            // does not leave later output captured.
            var saved = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            try { action(); }
            finally { Console.SetOut(saved); }
            return log.ToString();
        }

        // an HTTP request to the simulation's API, with frames running until it is answered
        public static (int status, string body) Request(Player player, HttpMethod method, string path, string json = null)
        {
            var request = new HttpRequestMessage(method, path);
            if (json != null) request.Content = new StringContent(json);
            // Sent without blocking; each round steps one frame and sleeps 1 ms until the task
            // completes, for at most 500 rounds, after which Result blocks until the request
            // finishes, or throws if it failed.
            Task<HttpResponseMessage> sent = http.SendAsync(request);
            for (int i = 0; i < 500 && !sent.IsCompleted; i++)
            {
                player.Step();
                Task.Delay(1).Wait();
            }
            var response = sent.Result;
            return ((int)response.StatusCode, response.Content.ReadAsStringAsync().Result);
        }

        public static (int status, string body) Get(Player player, string path) => Request(player, HttpMethod.Get, path);
        public static (int status, string body) Post(Player player, string path, string json) => Request(player, HttpMethod.Post, path, json);

        public static JsonElement Json(string body) => JsonDocument.Parse(body).RootElement;

        // a position the API answered: {"x":..,"y":..,"z":..}
        public static Vector3 Position(JsonElement json) =>
            new Vector3(json.GetProperty("x").GetSingle(), json.GetProperty("y").GetSingle(), json.GetProperty("z").GetSingle());

        /// <summary>
        /// Inclusive: points exactly the given distance apart count as near.
        /// </summary>
        public static bool Near(Vector3 a, Vector3 b, float distance) => Vector3.Distance(a, b) <= distance;

        // the action runs where numbers are written with a decimal comma, as in much of Europe
        public static void InCommaCulture(Action action)
        {
            // Clones the invariant culture and swaps its separators, so 1.5 is written as 1,5; the
            // saved culture is restored in finally even if the action throws.
            var saved = CultureInfo.CurrentCulture;
            var comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            comma.NumberFormat.NumberDecimalSeparator = ",";
            comma.NumberFormat.NumberGroupSeparator = ".";
            CultureInfo.CurrentCulture = comma;
            try { action(); }
            finally { CultureInfo.CurrentCulture = saved; }
        }
    }
}

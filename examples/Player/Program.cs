/*
 * Hosts the player interactively: it reads the scene and asset arguments, loads the scene, and
 * then runs a real-time loop that steps the engine about sixty times a second. A background thread
 * feeds standard-input lines into a queue. The loop takes at most one command per frame and holds
 * further commands back while an earlier command's frame count runs down.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;

namespace RoboticsPlayer
{
    // dotnet run --project examples/Player -- SCENE [--assets DIR]: runs the scene in real time and reads
    // typed commands on standard input, one per frame; the end of the input quits.
    static class Program
    {
        /// <summary>
        /// Any argument other than "--assets" and its value becomes the scene, so the last one
        /// wins.
        /// </summary>
        static int Main(string[] args)
        {
            string scene = "MainMenu", assets = Path.Combine("src", "Assets");
            for (int i = 0; i < args.Length; i++)
            {
                // A trailing "--assets" with no value falls to the else branch and is taken as the
                // scene name.
                if (args[i] == "--assets" && i + 1 < args.Length) assets = args[++i];
                else scene = args[i];
            }

            // The full path fixes a relative asset directory against the current directory at
            // start-up.
            var player = new Player(Path.GetFullPath(assets));
            player.Load(scene);

            var commands = new BlockingCollection<string>();
            // Console.ReadLine blocks, so reading happens off the frame loop; IsBackground lets
            // the process exit while the thread still waits for input.
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null) commands.Add(line);
                // Marks the end of input so the loop can stop once the queue is drained.
                commands.CompleteAdding();
            }) { IsBackground = true }.Start();

            const double frame = 1 / 60.0;
            var clock = Stopwatch.StartNew();
            double last = 0;
            // Frames still to run before the next command is taken; it is set from Execute's
            // frames.
            int waiting = 0;
            while (!Engine.QuitRequested)
            {
                // At most one command per iteration; the engine steps whether or not one was
                // taken.
                if (waiting == 0)
                {
                    // TryTake does not block, so frames keep running with no input pending.
                    if (commands.TryTake(out string command))
                    {
                        string output = player.Execute(command, out waiting);
                        if (output.Length > 0) Console.WriteLine(output);
                    }
                    else if (commands.IsCompleted) break;
                }
                double now = clock.Elapsed.TotalSeconds;
                // The real elapsed time is clamped to 1-100 ms, so a half-second stall advances
                // the simulation by only 0.1 s.
                Engine.Step((float)Math.Clamp(now - last, 0.001, 0.1));
                last = now;
                // "wait 3" gives three steps before the next command: the command's own frame plus
                // two more. A command that sets 0 still gets the one step of its own iteration.
                if (waiting > 0) waiting--;
                // The frame budget minus the time this step took: a 5 ms step leaves about 11.7 ms
                // of sleep.
                double spare = frame - (clock.Elapsed.TotalSeconds - now);
                if (spare > 0) Thread.Sleep(TimeSpan.FromSeconds(spare));
            }
            // Reached both after a quit request and after the end of input.
            Engine.Quit();
            return 0;
        }
    }
}

// The start: dotnet run --project host -- <Scene>. Starts the stand-in servers (unless settings name running ones),
// loads the scene, runs the frame loop in real time and reads the player's commands from standard input.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using StubEngine;
using UnityEngine;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string scene = args.Length > 0 ? args[0] : "Login";
            using var servers = Servers.StartUnlessRunning(Console.Out);
            HostGame.Boot();
            if (!Engine.HasScene(scene)) { Console.Error.WriteLine("no scene " + scene + "; scenes: " + string.Join(", ", Engine.SceneNames)); return 2; }
            Engine.LoadSceneNow(scene);

            var commands = new BlockingCollection<string>();
            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null) commands.Add(line);
            }) { IsBackground = true };
            reader.Start();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; commands.Add("quit"); };

            var clock = Stopwatch.StartNew();
            double last = 0, resumeAt = 0;
            while (true)
            {
                double now = clock.Elapsed.TotalSeconds;
                Engine.Step((float)Math.Min(0.1, now - last));
                last = now;
                bool quit = Application.QuitRequested;
                // One command a frame, as a player acts: what a click opens has started before the next click.
                if (!quit && now >= resumeAt && commands.TryTake(out var cmd))
                {
                    float r = Commands.Run(cmd, Console.Out);
                    if (r < 0) quit = true;
                    else if (r > 0) resumeAt = now + r;
                }
                if (quit) break;
                Thread.Sleep(15);
            }
            Engine.Quit();
            Engine.Step(0.016f);
            return 0;
        }
    }
}

using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

namespace Play
{
    /// <summary>
    /// The start: builds the scene, runs the frame loop at 30 frames a second in real time and
    /// executes the commands read from standard input between frames. Ends on "quit" or at the
    /// end of the input.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            Action<string> log = line => Console.Out.WriteLine(line);
            EngineLoop.Log = log;

            World world;
            try
            {
                world = World.Create();
            }
            catch (Exception e)
            {
                Console.Out.WriteLine("[error] " + e);
                return 1;
            }
            EngineLoop.Log = log;
            Shell shell;
            try
            {
                shell = new Shell(world, Console.Out);
            }
            catch (Exception e)
            {
                Console.Out.WriteLine("[error] " + e);
                return 1;
            }

            // stdin is read on its own thread; its lines are executed on this one, between frames
            var lines = new BlockingCollection<string>();
            var reader = new Thread(() =>
            {
                try
                {
                    string l;
                    while ((l = Console.In.ReadLine()) != null) lines.Add(l);
                }
                catch (Exception) { }
                lines.CompleteAdding();
            });
            reader.IsBackground = true;
            reader.Start();

            var clock = Stopwatch.StartNew();
            double frameMs = EngineLoop.FrameTime * 1000.0;
            double next = clock.Elapsed.TotalMilliseconds;
            while (!shell.Quit)
            {
                if (lines.TryTake(out var line))
                {
                    try { shell.Execute(line); }
                    catch (Exception e) { Console.Out.WriteLine("[error] " + e); }
                    next = clock.Elapsed.TotalMilliseconds + frameMs;
                    continue;
                }
                if (lines.IsCompleted) break;

                double now = clock.Elapsed.TotalMilliseconds;
                if (now < next)
                {
                    // wait for the next frame, or for a command if one comes first
                    if (lines.TryTake(out line, (int)Math.Max(1, next - now)))
                    {
                        try { shell.Execute(line); }
                        catch (Exception e) { Console.Out.WriteLine("[error] " + e); }
                        next = clock.Elapsed.TotalMilliseconds + frameMs;
                    }
                    continue;
                }
                try { EngineLoop.Frame(); }
                catch (Exception e) { Console.Out.WriteLine("[error] " + e); }
                next += frameMs;
                if (clock.Elapsed.TotalMilliseconds - next > 10 * frameMs) next = clock.Elapsed.TotalMilliseconds;
            }
            Console.Out.Flush();
            return 0;
        }
    }
}

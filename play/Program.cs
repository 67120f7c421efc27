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
    /// end of the input. Events print to standard output (EngineLoop.Log).
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            Shell shell;
            try
            {
                shell = new Shell(World.Create(), Console.Out);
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
                // a command, or none if the next frame is due first
                double wait = next - clock.Elapsed.TotalMilliseconds;
                if (lines.TryTake(out var line, wait > 0 ? (int)Math.Max(1, wait) : 0))
                {
                    try { shell.Execute(line); }
                    catch (Exception e) { Console.Out.WriteLine("[error] " + e); }
                    next = clock.Elapsed.TotalMilliseconds + frameMs;
                    continue;
                }
                if (lines.IsCompleted) break;
                if (clock.Elapsed.TotalMilliseconds < next) continue;
                try { EngineLoop.Frame(); }
                catch (Exception e) { Console.Out.WriteLine("[error] " + e); }
                next += frameMs;
                if (clock.Elapsed.TotalMilliseconds - next > 10 * frameMs) next = clock.Elapsed.TotalMilliseconds;
            }
            return 0;
        }
    }
}

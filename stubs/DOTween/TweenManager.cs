// Part of the small DOTween replacement written for this project: the list of running tweens,
// advanced once a frame by the headless engine (EngineLoop.Tweens gives the scaled delta time) and
// cleared when the engine resets (EngineLoop.Resetting).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening.Core
{
    internal static class TweenManager
    {
        private static readonly List<Tween> tweens = new List<Tween>();

        // The loop keeps its subscribers across resets, so they are added once.
        static TweenManager()
        {
            EngineLoop.Tweens += Update;
            EngineLoop.Resetting += tweens.Clear;
        }

        /// <summary>Starts tracking a new top-level tween; it first moves on the next update.</summary>
        internal static void Add(Tween tween)
        {
            tweens.Add(tween);
        }

        private static void Update(float deltaTime)
        {
            // Tweens made during this update start moving on the next one.
            Tween[] now = tweens.ToArray();
            foreach (Tween t in now)
            {
                if (!t.active || t.inSequence) continue;
                float next = t.elapsed + deltaTime * t.timeScale;
                if (next < 0f) next = 0f;
                if (t.started && next < t.delay) next = t.delay;    // played backwards to its start
                t.Goto(next);
            }
            tweens.RemoveAll(t => !t.active || t.inSequence);
        }

        /// <summary>Runs a tween callback; an exception in it is reported and does not stop the others.</summary>
        internal static void Call(TweenCallback callback)
        {
            try
            {
                callback();
            }
            catch (Exception e)
            {
                EngineLoop.Log("[error] " + e.GetType().Name + ": " + e.Message + " (in a tween callback)");
            }
        }
    }
}

// A small replacement for DOTween (DG.Tweening), written for this project: tweens that really run
// frame by frame on the headless engine's loop (EngineLoop.Tweens, scaled time, so they pause at
// Time.timeScale 0). Only what the game scripts use: Tweener/Sequence, eases, endless loops, delay,
// OnUpdate/OnComplete, Kill, Append/Join, and a tween's own timeScale (negative: backwards).
using System;
using System.Collections.Generic;
using DG.Tweening.Core;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease
    {
        Linear,
        OutQuad,
        OutCubic,
        InBack,
        OutBack
    }

    public enum RotateMode
    {
        FastBeyond360
    }

    public enum PathType
    {
        CatmullRom
    }

    /// <summary>A running animation. Completed or killed tweens stop and are dropped.</summary>
    public abstract class Tween
    {
        /// <summary>Speed of this tween; below zero it plays backwards (not past its start).</summary>
        public float timeScale = 1f;

        internal float delay;
        internal int loops = 1;                 // -1: forever
        internal Ease ease = Ease.OutQuad;      // DOTween's default ease
        internal TweenCallback onUpdate;
        internal TweenCallback onComplete;
        internal bool active = true;            // false once killed or completed
        internal bool started;                  // start values taken (after the delay)
        internal bool inSequence;               // driven by its sequence, not by the manager
        internal float elapsed;                 // time since the tween began, delay included

        /// <summary>One loop's length in seconds.</summary>
        internal abstract float Duration { get; }

        /// <summary>Delay plus every loop; infinite for endless loops.</summary>
        internal float FullDuration
        {
            get { return loops < 0 ? float.PositiveInfinity : delay + Duration * loops; }
        }

        /// <summary>Whether the animated object is gone (the tween then stops quietly).</summary>
        internal abstract bool TargetGone();

        /// <summary>Takes the start values, when the tween first runs after its delay.</summary>
        internal abstract void Startup();

        /// <summary>Sets the animated values for the loop's position (0..Duration).</summary>
        internal abstract void Apply(float position);

        /// <summary>Moves to the given time (delay included) and runs the callbacks.</summary>
        internal void Goto(float time)
        {
            if (!active) return;
            if (TargetGone())
            {
                active = false;
                return;
            }
            elapsed = time;
            if (time < delay) return;
            if (!started)
            {
                started = true;
                Startup();
            }
            float t = time - delay;
            float d = Duration;
            bool done = d <= 0f || (loops >= 0 && t >= d * loops);
            if (done)
            {
                Apply(d);
            }
            else
            {
                int loop = (int)Math.Floor(t / d);
                Apply(t - loop * d);
            }
            if (onUpdate != null)
            {
                TweenManager.Call(onUpdate);
            }
            if (!active) return;          // killed by its own update callback
            if (done)
            {
                active = false;
                if (onComplete != null)
                {
                    TweenManager.Call(onComplete);
                }
            }
        }
    }

    /// <summary>A tween of one value of one object.</summary>
    public class Tweener : Tween
    {
        private readonly UnityEngine.Object target;
        private readonly float duration;
        private readonly Action startup;
        private readonly Action<float> setter;   // takes the eased 0..1 progress

        internal Tweener(UnityEngine.Object target, float duration, Action startup, Action<float> setter)
        {
            this.target = target;
            this.duration = duration;
            this.startup = startup;
            this.setter = setter;
        }

        internal override float Duration
        {
            get { return duration; }
        }

        internal override bool TargetGone()
        {
            return target == null;
        }

        internal override void Startup()
        {
            startup();
        }

        internal override void Apply(float position)
        {
            float x = duration <= 0f ? 1f : position / duration;
            setter(EaseCurve.Evaluate(ease, x));
        }
    }

    /// <summary>Tweens played one after another (Append) or together (Join); not eased itself.</summary>
    public sealed class Sequence : Tween
    {
        private struct Item
        {
            public float start;
            public Tween tween;
        }

        private readonly List<Item> items = new List<Item>();
        private float lastStart;
        private float duration;

        internal Sequence()
        {
        }

        internal override float Duration
        {
            get { return duration; }
        }

        internal override bool TargetGone()
        {
            return false;
        }

        internal override void Startup()
        {
        }

        internal void Add(Tween tween, float start)
        {
            tween.inSequence = true;
            lastStart = start;
            items.Add(new Item { start = start, tween = tween });
            duration = Math.Max(duration, start + tween.FullDuration);
        }

        internal float End
        {
            get { return duration; }
        }

        internal float LastStart
        {
            get { return lastStart; }
        }

        internal override void Apply(float position)
        {
            for (int i = 0; i < items.Count; i++)
            {
                if (!active) return;
                Item item = items[i];
                if (position < item.start || !item.tween.active) continue;
                item.tween.Goto(Math.Min(position - item.start, item.tween.FullDuration));
            }
        }
    }
}

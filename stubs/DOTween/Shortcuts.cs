// Part of the small DOTween replacement written for this project: DOTween.Sequence(), the tween
// shortcuts on Transform (DOMove, DOLocalMove, DOLocalMoveX, DOScale, DORotate, DOPath) and the
// settings (SetEase, SetLoops, SetDelay, OnUpdate, OnComplete, Kill, Append, Join).
// A tween takes its start values when it first runs, after its delay, as DOTween does.
using System;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Core.PathCore;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        public static Sequence Sequence()
        {
            Sequence s = new Sequence();
            TweenManager.Add(s);
            return s;
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            float[] from = null;
            float[] to = Parts(endValue);
            return Make(target, duration,
                () => from = Parts(target.position),
                f => target.position = Vec(Mix(from, to, f)));
        }

        /// <summary>The game passes snapping false only.</summary>
        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            float[] from = null;
            float[] to = Parts(endValue);
            return Make(target, duration,
                () => from = Parts(target.localPosition),
                f => target.localPosition = Vec(Mix(from, to, f)));
        }

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration)
        {
            float from = 0f;
            return Make(target, duration,
                () => from = target.localPosition.x,
                f =>
                {
                    Vector3 p = target.localPosition;
                    target.localPosition = new Vector3(from + (endValue - from) * f, p.y, p.z);
                });
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            float[] from = null;
            float[] to = Parts(endValue);
            return Make(target, duration,
                () => from = Parts(target.localScale),
                f => target.localScale = Vec(Mix(from, to, f)));
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        /// <summary>
        /// Turns the world rotation from its Euler angles to the given ones the whole way
        /// (FastBeyond360), so (0, 0, 360) is a full spin.
        /// </summary>
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode)
        {
            float[] from = null;
            float[] to = Parts(endValue);
            return Make(target, duration,
                () => from = Parts(target.eulerAngles),
                f =>
                {
                    float[] e = Mix(from, to, f);
                    target.rotation = Quaternion.Euler(e[0], e[1], e[2]);
                });
        }

        /// <summary>Moves the world position from where it is through the waypoints on a Catmull-Rom curve, at constant speed.</summary>
        public static Tweener DOPath(this Transform target, Vector3[] path, float duration, PathType pathType)
        {
            TweenPath walk = null;
            return Make(target, duration,
                () =>
                {
                    float[][] points = new float[path.Length + 1][];
                    points[0] = Parts(target.position);
                    for (int i = 0; i < path.Length; i++)
                    {
                        points[i + 1] = Parts(path[i]);
                    }
                    walk = new TweenPath(points);
                },
                f => target.position = Vec(walk.PointAt(f)));
        }

        private static Tweener Make(Transform target, float duration, Action startup, Action<float> setter)
        {
            Tweener t = new Tweener(target, duration, startup, setter);
            TweenManager.Add(t);
            return t;
        }

        private static float[] Parts(Vector3 v)
        {
            return new float[] { v.x, v.y, v.z };
        }

        private static float[] Mix(float[] a, float[] b, float f)
        {
            return new float[] { a[0] + (b[0] - a[0]) * f, a[1] + (b[1] - a[1]) * f, a[2] + (b[2] - a[2]) * f };
        }

        private static Vector3 Vec(float[] p)
        {
            return new Vector3(p[0], p[1], p[2]);
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        /// <summary>Loops the tween; -1 loops forever.</summary>
        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            t.loops = loops;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = delay;
            return t;
        }

        /// <summary>Sets the callback run after every update; a second call replaces the first.</summary>
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onUpdate = action;
            return t;
        }

        /// <summary>Sets the callback run once when the tween ends (not when it is killed).</summary>
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        /// <summary>Adds a tween after everything already in the sequence.</summary>
        public static Sequence Append(this Sequence s, Tween t)
        {
            s.Add(t, s.End);
            return s;
        }

        /// <summary>Adds a tween starting together with the last one added.</summary>
        public static Sequence Join(this Sequence s, Tween t)
        {
            s.Add(t, s.LastStart);
            return s;
        }
    }

    public static class TweenExtensions
    {
        /// <summary>Stops the tween. Harmless on a null, finished or killed tween (the game passes complete false only).</summary>
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t != null) t.active = false;
        }
    }
}

// Headless stand-in of the Unity engine written for this project (no renderer): the frame loop that drives the scripts.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// Drives the game in place of Unity's player loop; everything runs on the thread that calls Frame.
    ///
    /// Frame order: wait for background operations (at most 60 s), posted callbacks, Awake/OnEnable of
    /// newly active scripts, Start, Update, coroutines, Invoke timers, animation events, the Tweens event, trigger
    /// enter/exit, end-of-frame coroutines, deferred Destroy, then time advances.
    ///
    /// Reset: raises <see cref="Resetting"/> first (other stand-ins clear their own state there; the
    /// Tweens subscribers are kept), then forgets every object without calling its messages (each
    /// becomes == null), and clears coroutines, invokes, playing clips, trigger pairs, posted callbacks, background
    /// count, time (0, timeScale 1, frame 0) and the touch. Log is kept.
    ///
    /// Touch: a touch set with Touch() is seen by the next frame. After a frame that saw Began or
    /// Moved it stays Stationary until the next call; after the frame that saw Ended it is gone.
    /// </summary>
    public static class EngineLoop
    {
        public const float FrameTime = 1f / 30f;

        public static int frameCount => s_frame;

        /// <summary>Called each frame after coroutines with Time.deltaTime (tween engines hook here).</summary>
        public static event Action<float> Tweens;

        /// <summary>Raised at the start of Reset, before the objects go, so other stand-ins clear their state.</summary>
        public static event Action Resetting;

        /// <summary>Event printer: one line each, e.g. "[music] name", "[error] ...".</summary>
        public static Action<string> Log = Console.WriteLine;

        // ---- state ----
        internal static int s_frame;
        internal static double s_time;
        internal static float s_timeScale = 1f, s_deltaTime = FrameTime;
        internal static bool s_loading;
        internal static readonly List<GameObject> s_objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        internal static readonly List<Collider2D> s_colliders = new List<Collider2D>();
        internal static readonly List<Camera> s_cameras = new List<Camera>();
        internal static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        internal static readonly List<InvokeEntry> s_invokes = new List<InvokeEntry>();
        internal static readonly List<Animator> s_animators = new List<Animator>();
        static readonly List<Object> s_destroyQueue = new List<Object>();
        static readonly ConcurrentQueue<Action> s_posted = new ConcurrentQueue<Action>();
        static readonly object s_bgLock = new object();
        static int s_background;

        internal static bool s_touchActive;
        internal static TouchPhase s_touchPhase;
        internal static Vector3 s_mousePos;

        internal sealed class InvokeEntry
        {
            public MonoBehaviour owner;
            public string method;
            public double at;
            public bool cancelled;
        }

        // ---- scene loading ----

        /// <summary>Scene load begins: scripts added from now on are not awoken until EndLoading.</summary>
        public static void BeginLoading() { s_loading = true; }

        /// <summary>Awake then OnEnable of every pending script on an active object, in the order they were added.</summary>
        public static void EndLoading()
        {
            s_loading = false;
            AwakePending();
        }

        static void AwakePending()
        {
            for (int i = 0; i < s_behaviours.Count; i++)
            {
                var b = s_behaviours[i];
                if (!b.m_destroyed && !b.m_awoken && b.m_gameObject.activeInHierarchy) UpdateState(b);
            }
        }

        // ---- threads ----

        /// <summary>Thread-safe: runs a at the next frame on the loop thread.</summary>
        public static void Post(Action a) { s_posted.Enqueue(a); }

        /// <summary>A background operation started; Frame waits for it (call EndBackground after posting its callback).</summary>
        public static void BeginBackground() { lock (s_bgLock) s_background++; }
        public static void EndBackground()
        {
            lock (s_bgLock)
            {
                if (s_background > 0) s_background--;
                Monitor.PulseAll(s_bgLock);
            }
        }

        // ---- input ----

        /// <summary>Sets the one simulated touch for the next frame.</summary>
        public static void Touch(Vector2 screenPos, TouchPhase phase)
        {
            s_touchActive = true;
            s_touchPhase = phase;
            s_mousePos = new Vector3(screenPos.x, screenPos.y, 0);
        }

        // ---- the loop ----

        /// <summary>Runs round(seconds * 30) frames at once.</summary>
        public static void Run(float seconds)
        {
            int n = (int)Math.Round(seconds / FrameTime);
            for (int i = 0; i < n; i++) Frame();
        }

        public static void Frame()
        {
            lock (s_bgLock)
            {
                var deadline = DateTime.UtcNow.AddSeconds(60);
                while (s_background > 0)
                {
                    var left = deadline - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero) { Console.Error.WriteLine("[engine] background operations still running after 60 s"); break; }
                    Monitor.Wait(s_bgLock, left);
                }
            }
            for (int n = s_posted.Count; n > 0 && s_posted.TryDequeue(out var a); n--)
            {
                try { a(); } catch (Exception e) { Debug.LogException(e, null); }
            }

            s_frame++;
            s_deltaTime = FrameTime * s_timeScale;
            if (!s_loading) AwakePending();

            // Start, before the first Update (scripts enabled by another Start start this frame too).
            for (int i = 0; i < s_behaviours.Count; i++)
            {
                var b = s_behaviours[i];
                if (!b.m_started && b.m_awoken && Live(b))
                {
                    b.m_started = true;
                    Messages.Send(b, "Start");
                }
            }

            Call("Update");
            RunCoroutines(false);
            RunInvokes();
            foreach (var a in s_animators.ToArray()) a.Step();
            Tweens?.Invoke(s_deltaTime);
            Physics2D.Step();
            RunCoroutines(true);
            RunDestroys();
            Compact();

            if (s_touchActive)
            {
                if (s_touchPhase == TouchPhase.Ended) s_touchActive = false;
                else s_touchPhase = TouchPhase.Stationary;
            }
            s_time += FrameTime * s_timeScale;
        }

        static bool Live(MonoBehaviour b) => !b.m_destroyed && b.m_enabled && b.m_gameObject.activeInHierarchy;

        static void Call(string message)
        {
            int n = s_behaviours.Count;
            for (int i = 0; i < n; i++)
            {
                var b = s_behaviours[i];
                if (b.m_started && Live(b)) Messages.Send(b, message);
            }
        }

        static void RunCoroutines(bool endOfFrame)
        {
            int n = s_coroutines.Count;
            for (int i = 0; i < n; i++)
            {
                var co = s_coroutines[i];
                if (co.Ready(endOfFrame)) co.Step();
            }
        }

        static void RunInvokes()
        {
            int n = s_invokes.Count;
            for (int i = 0; i < n; i++)
            {
                var e = s_invokes[i];
                if (e.cancelled || e.owner.m_destroyed || s_time < e.at - 1e-5) continue;
                e.cancelled = true;
                var m = Messages.Find(e.owner.GetType(), e.method);
                if (m == null) { Debug.LogError("Trying to Invoke method: " + e.owner.GetType().Name + "." + e.method + " couldn't be called."); continue; }
                try { Messages.Call(m, e.owner, null); } catch (Exception ex) { Debug.LogException(ex, e.owner); }
            }
        }

        static void Compact()
        {
            s_objects.RemoveAll(o => o.m_destroyed);
            s_behaviours.RemoveAll(o => o.m_destroyed);
            s_colliders.RemoveAll(o => o.m_destroyed);
            s_cameras.RemoveAll(o => o.m_destroyed);
            s_coroutines.RemoveAll(c => c.m_done);
            s_invokes.RemoveAll(e => e.cancelled || e.owner.m_destroyed);
            s_animators.RemoveAll(a => !a.Playing);
        }

        /// <summary>Forgets everything: a fresh engine, as in a new process.</summary>
        public static void Reset()
        {
            Resetting?.Invoke();
            foreach (var go in s_objects)
            {
                go.m_destroyed = true;
                foreach (var c in go.m_components) c.m_destroyed = true;
            }
            s_objects.Clear();
            s_behaviours.Clear();
            s_colliders.Clear();
            s_cameras.Clear();
            foreach (var co in s_coroutines) co.Stop();
            s_coroutines.Clear();
            s_invokes.Clear();
            s_animators.Clear();
            s_destroyQueue.Clear();
            while (s_posted.TryDequeue(out _)) { }
            lock (s_bgLock) s_background = 0;
            Physics2D.Clear();
            s_frame = 0;
            s_time = 0;
            s_timeScale = 1f;
            s_deltaTime = FrameTime;
            s_loading = false;
            s_touchActive = false;
            s_mousePos = Vector3.zero;
        }

        // ---- lifecycle (internal) ----

        /// <summary>A component was added with AddComponent.</summary>
        internal static void Added(Component c)
        {
            if (c is MonoBehaviour b)
            {
                s_behaviours.Add(b);
                UpdateState(b);
            }
            else if (c is Collider2D col) col.UpdateEffective();
            else if (c is Animator a) a.UpdateActive();
        }

        /// <summary>Brings every script in the hierarchy in line with its activation: Awake, OnEnable, OnDisable.</summary>
        internal static void Refresh(GameObject go)
        {
            foreach (var c in go.m_components.ToArray())
            {
                if (c is MonoBehaviour b) UpdateState(b);
                else if (c is Collider2D col) col.UpdateEffective();
                else if (c is Animator a) a.UpdateActive();
            }
            foreach (var child in go.m_transform.m_children.ToArray())
                if (!child.m_destroyed) Refresh(child.m_gameObject);
        }

        internal static void UpdateState(MonoBehaviour b)
        {
            if (b.m_destroyed || b.m_gameObject == null) return;
            bool active = b.m_gameObject.activeInHierarchy;
            if (active && !b.m_awoken)
            {
                if (s_loading) return;
                b.m_awoken = true;
                Messages.Send(b, "Awake");
                if (b.m_destroyed) return;
                active = b.m_gameObject.activeInHierarchy;
            }
            bool on = active && b.m_enabled && b.m_awoken;
            if (on && !b.m_onEnableCalled)
            {
                b.m_onEnableCalled = true;
                Messages.Send(b, "OnEnable");
            }
            else if (!on && b.m_onEnableCalled)
            {
                b.m_onEnableCalled = false;
                Messages.Send(b, "OnDisable");
            }
            if (!b.m_gameObject.activeInHierarchy)
                foreach (var co in s_coroutines) if (co.m_owner == b) co.Stop();
        }

        // ---- destruction (internal) ----

        internal static void QueueDestroy(Object obj) { s_destroyQueue.Add(obj); }

        static void RunDestroys()
        {
            var due = s_destroyQueue.ToArray();
            s_destroyQueue.Clear();
            foreach (var o in due) DestroyNow(o);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_destroyed) return;
            if (obj is GameObject go)
            {
                go.m_transform.m_parent?.m_children.Remove(go.m_transform);
                var all = new List<GameObject>();
                Gather(go, all);
                // As in Unity: OnDisable of the enabled scripts, before anything is torn down.
                foreach (var o in all)
                    foreach (var c in o.m_components.ToArray()) if (c is MonoBehaviour b) Disable(b);
                foreach (var o in all)
                    foreach (var c in o.m_components.ToArray()) Finish(c);
                foreach (var o in all) o.m_destroyed = true;
            }
            else if (obj is Transform)
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            else if (obj is Component c)
            {
                if (c is MonoBehaviour b) Disable(b);
                Finish(c);
                c.m_gameObject?.m_components.Remove(c);
            }
            else obj.m_destroyed = true;
        }

        static void Gather(GameObject go, List<GameObject> all)
        {
            all.Add(go);
            foreach (var t in go.m_transform.m_children) Gather(t.m_gameObject, all);
        }

        static void Disable(MonoBehaviour b)
        {
            foreach (var co in s_coroutines) if (co.m_owner == b) co.Stop();
            if (b.m_onEnableCalled)
            {
                b.m_onEnableCalled = false;
                Messages.Send(b, "OnDisable");
            }
        }

        static void Finish(Component c)
        {
            if (c.m_destroyed) return;
            if (c is Collider2D col) Physics2D.Remove(col);
            if (c is MonoBehaviour b)
            {
                foreach (var co in s_coroutines) if (co.m_owner == b) co.Stop();
                foreach (var e in s_invokes) if (e.owner == b) e.cancelled = true;
            }
            c.m_destroyed = true;
        }
    }
}

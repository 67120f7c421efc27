// Headless stand-in of the Unity engine written for this project (no renderer): MonoBehaviour, coroutines, Invoke.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// A script. Its messages (Awake, Start, Update, OnEnable, OnDisable, OnTriggerEnter2D,
    /// OnTriggerExit2D) are instance methods of any access, found by name.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool m_awoken, m_onEnableCalled, m_started;

        internal override void OnEnabledChanged() => EngineLoop.UpdateState(this);

        // ---- coroutines ----

        /// <summary>Runs the routine at once up to its first yield, then once per frame as its yields ask.</summary>
        public void StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("StartCoroutine: routine is null");
            if (m_destroyed || m_gameObject == null || !m_gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return;
            }
            var co = new Coroutine(this, routine);
            EngineLoop.s_coroutines.Add(co);
            co.Step();
        }

        public void StartCoroutine(string methodName) => StartCoroutine(methodName, null);
        public void StartCoroutine(string methodName, object value)
        {
            var m = Messages.Find(GetType(), methodName);
            if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return; }
            var args = m.GetParameters().Length == 0 ? null : new[] { value };
            StartCoroutine((IEnumerator)Messages.Call(m, this, args));
        }

        public void StopAllCoroutines()
        {
            foreach (var co in EngineLoop.s_coroutines) if (co.m_owner == this) co.Stop();
        }

        // ---- Invoke (scaled time; keeps running while the object is inactive, as in Unity) ----

        public void Invoke(string methodName, float time)
            => EngineLoop.s_invokes.Add(new EngineLoop.InvokeEntry { owner = this, method = methodName, at = EngineLoop.s_time + time });
        public void CancelInvoke()
        {
            foreach (var e in EngineLoop.s_invokes) if (e.owner == this) e.cancelled = true;
        }
    }

    /// <summary>Resumes once this many seconds of scaled game time have passed (Time.timeScale 0 holds it).</summary>
    public sealed class WaitForSeconds
    {
        internal readonly float m_seconds;
        public WaitForSeconds(float seconds) { m_seconds = seconds; }
    }

    /// <summary>Resumes at the end of the current frame (after the trigger messages).</summary>
    public sealed class WaitForEndOfFrame { }

    /// <summary>A running coroutine: a stack of enumerators (a yielded IEnumerator runs nested).</summary>
    internal sealed class Coroutine
    {
        internal enum Wait { Frame, Seconds, EndOfFrame }

        internal readonly MonoBehaviour m_owner;
        internal bool m_done;
        readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal Wait m_wait;
        internal int m_frame;
        internal double m_until;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_owner = owner;
            m_stack.Push(routine);
        }

        internal void Stop() { m_done = true; m_stack.Clear(); }

        /// <summary>Whether the phase may resume it now.</summary>
        internal bool Ready(bool endOfFrame)
        {
            if (m_done) return false;
            switch (m_wait)
            {
                case Wait.EndOfFrame: return endOfFrame;
                case Wait.Frame: return !endOfFrame && EngineLoop.s_frame > m_frame;
                default: return !endOfFrame && EngineLoop.s_frame > m_frame && EngineLoop.s_time >= m_until - 1e-5;
            }
        }

        /// <summary>Advances until the next yield that waits.</summary>
        internal void Step()
        {
            while (!m_done)
            {
                var top = m_stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e, m_owner);
                    Stop();
                    return;
                }
                if (m_done) return;
                if (!moved)
                {
                    m_stack.Pop();
                    if (m_stack.Count == 0) { m_done = true; return; }
                    continue;
                }
                m_frame = EngineLoop.s_frame;
                switch (top.Current)
                {
                    case IEnumerator nested: m_stack.Push(nested); continue;
                    case WaitForSeconds w: m_wait = Wait.Seconds; m_until = EngineLoop.s_time + w.m_seconds; return;
                    case WaitForEndOfFrame _: m_wait = Wait.EndOfFrame; return;
                    default: m_wait = Wait.Frame; return;
                }
            }
        }
    }

    /// <summary>Finds and calls message methods by name; MethodInfo cached per type.</summary>
    internal static class Messages
    {
        static readonly Dictionary<(Type, string), MethodInfo> s_cache = new Dictionary<(Type, string), MethodInfo>();
        static readonly object[] s_noArgs = new object[0];

        internal static MethodInfo Find(Type type, string name)
        {
            if (s_cache.TryGetValue((type, name), out var m)) return m;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && m == null; t = t.BaseType)
                foreach (var mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (mi.Name == name && mi.GetParameters().Length <= 1 && !mi.ContainsGenericParameters) { m = mi; if (mi.GetParameters().Length == 0) break; }
            s_cache[(type, name)] = m;
            return m;
        }

        /// <summary>Calls the method, unwrapping exceptions (which propagate to the caller).</summary>
        internal static object Call(MethodInfo m, object target, object[] args)
        {
            try { return m.Invoke(target, args ?? (m.GetParameters().Length == 0 ? s_noArgs : new object[1])); }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        /// <summary>Sends a message if the script has it; an exception is logged, as Unity does, and does not stop the loop.</summary>
        internal static void Send(MonoBehaviour b, string name, object arg = null)
        {
            var m = Find(b.GetType(), name);
            if (m == null) return;
            try
            {
                var args = m.GetParameters().Length == 0 ? s_noArgs : new[] { arg };
                Call(m, b, args);
            }
            catch (Exception e) { Debug.LogException(e, b); }
        }
    }
}

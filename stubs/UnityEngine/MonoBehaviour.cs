// Headless stand-in of the Unity engine written for this project (no renderer): MonoBehaviour, coroutines, Invoke.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// A script. Its messages (Awake, Start, Update, LateUpdate, OnEnable, OnDisable, OnDestroy,
    /// OnTriggerEnter2D, OnTriggerExit2D) are instance methods of any access, found by name.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool m_awoken, m_onEnableCalled, m_started;

        internal override void OnEnabledChanged() => EngineLoop.UpdateState(this);

        public static void print(object message) => Debug.Log(message);

        // ---- coroutines ----

        /// <summary>Runs the routine at once up to its first yield, then once per frame as its yields ask.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("StartCoroutine: routine is null");
            if (m_destroyed || m_gameObject == null || !m_gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            EngineLoop.s_coroutines.Add(co);
            co.Step();
            return co;
        }

        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = Messages.Find(GetType(), methodName);
            if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            var args = m.GetParameters().Length == 0 ? null : new[] { value };
            var routine = (IEnumerator)Messages.Call(m, this, args);
            var co = StartCoroutine(routine);
            if (co != null) co.m_methodName = methodName;
            return co;
        }

        public void StopCoroutine(Coroutine routine) { if (routine != null && routine.m_owner == this) routine.Stop(); }
        public void StopCoroutine(IEnumerator routine)
        {
            foreach (var co in EngineLoop.s_coroutines) if (co.m_owner == this && co.m_root == routine) co.Stop();
        }
        public void StopCoroutine(string methodName)
        {
            foreach (var co in EngineLoop.s_coroutines) if (co.m_owner == this && co.m_methodName == methodName) co.Stop();
        }
        public void StopAllCoroutines()
        {
            foreach (var co in EngineLoop.s_coroutines) if (co.m_owner == this) co.Stop();
        }

        // ---- Invoke (scaled time; keeps running while the object is inactive, as in Unity) ----

        public void Invoke(string methodName, float time) => InvokeRepeating(methodName, time, -1f);
        public void InvokeRepeating(string methodName, float time, float repeatRate)
            => EngineLoop.s_invokes.Add(new EngineLoop.InvokeEntry { owner = this, method = methodName, at = EngineLoop.s_time + time, rate = repeatRate });
        public void CancelInvoke()
        {
            foreach (var e in EngineLoop.s_invokes) if (e.owner == this) e.cancelled = true;
        }
        public void CancelInvoke(string methodName)
        {
            foreach (var e in EngineLoop.s_invokes) if (e.owner == this && e.method == methodName) e.cancelled = true;
        }
        public bool IsInvoking() => EngineLoop.s_invokes.Exists(e => e.owner == this && !e.cancelled);
        public bool IsInvoking(string methodName) => EngineLoop.s_invokes.Exists(e => e.owner == this && !e.cancelled && e.method == methodName);
    }

    public class YieldInstruction { }

    /// <summary>Resumes once this many seconds of scaled game time have passed (Time.timeScale 0 holds it).</summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_seconds;
        public WaitForSeconds(float seconds) { m_seconds = seconds; }
    }

    /// <summary>Resumes after LateUpdate of the current frame.</summary>
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    /// <summary>A running coroutine: a stack of enumerators (a yielded IEnumerator runs nested).</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait { Frame, Seconds, EndOfFrame, Routine }

        internal readonly MonoBehaviour m_owner;
        internal readonly IEnumerator m_root;
        internal string m_methodName;
        internal bool m_done;
        readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal Wait m_wait;
        internal int m_frame;
        internal double m_until;
        internal Coroutine m_waitFor;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_owner = owner;
            m_root = routine;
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
                case Wait.Seconds: return !endOfFrame && EngineLoop.s_frame > m_frame && EngineLoop.s_time >= m_until - 1e-5;
                default: return !endOfFrame && m_waitFor.m_done;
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
                    case Coroutine c when !c.m_done && c != this: m_wait = Wait.Routine; m_waitFor = c; return;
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
                var result = Call(m, b, args);
                if (result is IEnumerator routine && b.m_gameObject.activeInHierarchy) b.StartCoroutine(routine);
            }
            catch (Exception e) { Debug.LogException(e, b); }
        }
    }
}

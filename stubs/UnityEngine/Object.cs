// Headless stand-in of the Unity engine written for this project (no renderer): Object, GameObject, Component, Behaviour.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }

    /// <summary>
    /// Base of everything the engine owns. A destroyed Object compares equal to null and is false as a bool.
    /// </summary>
    public class Object
    {
        internal bool m_destroyed;
        string m_name = "";
        static int s_lastId;
        readonly int m_id = System.Threading.Interlocked.Decrement(ref s_lastId);

        /// <summary>A number unique to this object (negative, as for objects made at run time).</summary>
        public int GetInstanceID() => m_id;

        public virtual string name { get => m_name; set => m_name = value ?? ""; }

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.m_destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object o) => o is Object u ? this == u : (o == null && IsNull(this));
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        public override string ToString() => IsNull(this) ? "null" : name + " (" + GetType().FullName + ")";

        /// <summary>Destroys at the end of the current frame (or after t seconds of game time).</summary>
        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t) { if (!IsNull(obj)) EngineLoop.QueueDestroy(obj, t); }
        public static void DestroyImmediate(Object obj) { if (!IsNull(obj)) EngineLoop.DestroyNow(obj); }

        // Instantiate: a GameObject (or a component's GameObject) is cloned with its whole hierarchy.
        public static T Instantiate<T>(T original) where T : Object
            => (T)Cloner.Clone(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object
            => (T)Cloner.Clone(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object
            => (T)Cloner.Clone(original, parent, instantiateInWorldSpace, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => (T)Cloner.Clone(original, null, false, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
            => (T)Cloner.Clone(original, parent, false, position, rotation);

        /// <summary>The first component of type T on an active object (in creation order), or null.</summary>
        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static Object FindObjectOfType(Type type)
        {
            foreach (var go in EngineLoop.s_objects)
            {
                if (go.m_destroyed || !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) return go;
                foreach (var c in go.m_components)
                    if (!c.m_destroyed && type.IsInstanceOfType(c)) return c;
            }
            return null;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_activeSelf = true;
        internal Transform m_transform;
        string m_tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            m_transform = new Transform();
            m_transform.m_gameObject = this;
            m_components.Add(m_transform);
            EngineLoop.s_objects.Add(this);
        }

        public Transform transform => m_transform;
        public GameObject gameObject => this;
        public string tag { get => m_tag; set => m_tag = value ?? "Untagged"; }
        public int layer { get; set; }
        public bool CompareTag(string t) => m_tag == t;

        public bool activeSelf => m_activeSelf;
        public bool activeInHierarchy
        {
            get
            {
                for (var t = m_transform; t != null; t = t.m_parent)
                    if (!t.m_gameObject.m_activeSelf) return false;
                return !m_destroyed;
            }
        }

        /// <summary>Activates or deactivates; Awake/OnEnable/OnDisable run at once on the whole hierarchy.</summary>
        public void SetActive(bool value)
        {
            if (m_destroyed || m_activeSelf == value) return;
            m_activeSelf = value;
            EngineLoop.Refresh(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type)) return m_transform.ReplaceWith(type);
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            EngineLoop.Added(c);
            return c;
        }

        internal void Attach(Component c)
        {
            c.m_gameObject = this;
            m_components.Add(c);
            if (c is Camera cam) EngineLoop.s_cameras.Add(cam);
            if (c is Collider2D col) EngineLoop.s_colliders.Add(col);
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type)
        {
            foreach (var c in m_components)
                if (!c.m_destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T[] GetComponents<T>() => Cast<T>(GetComponents(typeof(T)));
        public Component[] GetComponents(Type type)
        {
            var list = new List<Component>();
            foreach (var c in m_components)
                if (!c.m_destroyed && type.IsInstanceOfType(c)) list.Add(c);
            return list.ToArray();
        }
        public T GetComponentInChildren<T>(bool includeInactive = false) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public Component GetComponentInChildren(Type type, bool includeInactive = false)
        {
            var all = GetComponentsInChildren(type, includeInactive);
            return all.Length > 0 ? all[0] : null;
        }
        /// <summary>This object's and its descendants' components, depth first; inactive ones only when asked.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Cast<T>(GetComponentsInChildren(typeof(T), includeInactive));
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            var list = new List<Component>();
            Collect(m_transform, type, includeInactive, list);
            return list.ToArray();
        }
        static void Collect(Transform t, Type type, bool includeInactive, List<Component> list)
        {
            var go = t.m_gameObject;
            if (!includeInactive && !go.activeInHierarchy) return;
            foreach (var c in go.m_components)
                if (!c.m_destroyed && type.IsInstanceOfType(c)) list.Add(c);
            foreach (var child in t.m_children) Collect(child, type, includeInactive, list);
        }
        static T[] Cast<T>(Component[] cs)
        {
            var r = new T[cs.Length];
            for (int i = 0; i < cs.Length; i++) r[i] = (T)(object)cs[i];
            return r;
        }

        /// <summary>An active object by name, or by a path "a/b" from a root.</summary>
        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                string path = name.TrimStart('/');
                int slash = path.IndexOf('/');
                string root = path.Substring(0, slash);
                foreach (var go in EngineLoop.s_objects)
                {
                    if (go.m_destroyed || go.m_transform.m_parent != null || go.name != root) continue;
                    var t = go.m_transform.Find(path.Substring(slash + 1));
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            foreach (var go in EngineLoop.s_objects)
                if (!go.m_destroyed && go.name == name && go.activeInHierarchy) return go;
            return null;
        }
        public static GameObject FindGameObjectWithTag(string tag) => FindWithTag(tag);
        public static GameObject FindWithTag(string tag)
        {
            foreach (var go in EngineLoop.s_objects)
                if (!go.m_destroyed && go.m_tag == tag && go.activeInHierarchy) return go;
            return null;
        }
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            var list = new List<GameObject>();
            foreach (var go in EngineLoop.s_objects)
                if (!go.m_destroyed && go.m_tag == tag && go.activeInHierarchy) list.Add(go);
            return list.ToArray();
        }
    }

    public class Component : Object
    {
        internal GameObject m_gameObject;

        public GameObject gameObject => m_gameObject;
        public Transform transform => m_gameObject?.m_transform;
        public override string name { get => m_gameObject != null ? m_gameObject.name : base.name; set { if (m_gameObject != null) m_gameObject.name = value; else base.name = value; } }
        public string tag { get => m_gameObject.tag; set => m_gameObject.tag = value; }
        public bool CompareTag(string t) => m_gameObject.CompareTag(t);

        public T GetComponent<T>() => m_gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => m_gameObject.GetComponent(type);
        public T[] GetComponents<T>() => m_gameObject.GetComponents<T>();
        public Component[] GetComponents(Type type) => m_gameObject.GetComponents(type);
        public T GetComponentInChildren<T>(bool includeInactive = false) => m_gameObject.GetComponentInChildren<T>(includeInactive);
        public Component GetComponentInChildren(Type type, bool includeInactive = false) => m_gameObject.GetComponentInChildren(type, includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_gameObject.GetComponentsInChildren<T>(includeInactive);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => m_gameObject.GetComponentsInChildren(type, includeInactive);
    }

    /// <summary>A component that can be enabled and disabled.</summary>
    public class Behaviour : Component
    {
        internal bool m_enabled = true;
        public bool enabled
        {
            get => m_enabled;
            set
            {
                if (m_enabled == value) return;
                m_enabled = value;
                if (m_gameObject != null && !m_destroyed) OnEnabledChanged();
            }
        }
        public bool isActiveAndEnabled => m_enabled && m_gameObject != null && m_gameObject.activeInHierarchy;
        internal virtual void OnEnabledChanged() { }
    }
}

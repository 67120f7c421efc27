// Headless stand-in of the Unity engine written for this project (no renderer): Object, GameObject, Component, Behaviour.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Gives engine objects Unity-like identity and lifetime: a destroyed Object equals null and
    /// tests false. A GameObject keeps its components in a list that starts with its Transform, and
    /// it adds itself to the engine loop's object list. Lookups walk these lists in creation order
    /// and skip destroyed entries; the static finds also skip inactive objects. Destroy only queues
    /// the object, while SetActive and AddComponent hand their changes to the engine loop at once.
    /// </summary>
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

        /// <summary>Destroys at the end of the current frame.</summary>
        public static void Destroy(Object obj) { if (!IsNull(obj)) EngineLoop.QueueDestroy(obj); }

        // Instantiate: a GameObject is cloned with its whole hierarchy.
        public static GameObject Instantiate(GameObject original)
            => Cloner.Clone(original, null, null);
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
            => Cloner.Clone(original, position, rotation);

        /// <summary>The first component of type T on an active object (in creation order), or null.</summary>
        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (var go in EngineLoop.s_objects)
            {
                if (go.m_destroyed || !go.activeInHierarchy) continue;
                if (go is T g) return g;
                foreach (var c in go.m_components)
                    if (!c.m_destroyed && c is T t) return t;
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
        /// <summary>
        /// Any string is taken as a tag here, and null becomes "Untagged"; Unity throws for a tag
        /// that is not defined in its tag list.
        /// </summary>
        public string tag { get => m_tag; set => m_tag = value ?? "Untagged"; }
        public int layer { get; set; }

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

        public T AddComponent<T>() where T : Component
        {
            var type = typeof(T);
            if (typeof(Transform).IsAssignableFrom(type)) return (T)(Component)m_transform.ReplaceWith(type);
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            EngineLoop.Added(c);
            return (T)c;
        }

        internal void Attach(Component c)
        {
            c.m_gameObject = this;
            m_components.Add(c);
            if (c is Camera cam) EngineLoop.s_cameras.Add(cam);
            if (c is Collider2D col) EngineLoop.s_colliders.Add(col);
        }

        public T GetComponent<T>()
        {
            foreach (var c in m_components)
                if (!c.m_destroyed && c is T t) return t;
            return default;
        }
        /// <summary>This object's and its descendants' components, depth first; inactive ones only when asked.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(m_transform, includeInactive, list);
            return list.ToArray();
        }
        static void Collect<T>(Transform t, bool includeInactive, List<T> list)
        {
            var go = t.m_gameObject;
            if (!includeInactive && !go.activeInHierarchy) return;
            foreach (var c in go.m_components)
                if (!c.m_destroyed && c is T x) list.Add(x);
            foreach (var child in t.m_children) Collect(child, includeInactive, list);
        }

        /// <summary>The first active object with the tag (in creation order), or null.</summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (var go in EngineLoop.s_objects)
                if (!go.m_destroyed && go.m_tag == tag && go.activeInHierarchy) return go;
            return null;
        }
    }

    public class Component : Object
    {
        internal GameObject m_gameObject;

        public GameObject gameObject => m_gameObject;
        public Transform transform => m_gameObject?.m_transform;
        public override string name { get => m_gameObject != null ? m_gameObject.name : base.name; set { if (m_gameObject != null) m_gameObject.name = value; else base.name = value; } }

        public T GetComponent<T>() => m_gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_gameObject.GetComponentsInChildren<T>(includeInactive);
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
        internal virtual void OnEnabledChanged() { }
    }
}

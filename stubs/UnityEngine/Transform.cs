// Headless stand-in of the Unity engine written for this project (no renderer): Transform and RectTransform.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Position, rotation and scale in a parent/child hierarchy.</summary>
    public class Transform : Component, IEnumerable
    {
        internal Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();
        internal Vector3 m_localPosition;
        internal Quaternion m_localRotation = Quaternion.identity;
        internal Vector3 m_localScale = Vector3.one;

        internal Transform() { }

        public Transform parent => m_parent;
        public int childCount => m_children.Count;
        public Transform GetChild(int index) => m_children[index];
        public IEnumerator GetEnumerator() => new List<Transform>(m_children).GetEnumerator();

        public Vector3 localPosition { get => m_localPosition; set => m_localPosition = value; }
        public Quaternion localRotation { get => m_localRotation; set => m_localRotation = value; }
        public Vector3 localScale { get => m_localScale; set => m_localScale = value; }

        public Vector3 position
        {
            get => m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition);
            set => m_localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation;
            set => m_localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value;
        }
        public Vector3 eulerAngles => rotation.eulerAngles;
        /// <summary>World scale, ignoring the skew that rotated parents with uneven scale would give.</summary>
        public Vector3 lossyScale => m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale);

        /// <summary>A point in this transform's local space to world space.</summary>
        public Vector3 TransformPoint(Vector3 p)
        {
            var q = m_localRotation * Vector3.Scale(m_localScale, p) + m_localPosition;
            return m_parent == null ? q : m_parent.TransformPoint(q);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var q = m_parent == null ? p : m_parent.InverseTransformPoint(p);
            q = Quaternion.Inverse(m_localRotation) * (q - m_localPosition);
            return new Vector3(Div(q.x, m_localScale.x), Div(q.y, m_localScale.y), Div(q.z, m_localScale.z));
        }
        static float Div(float a, float b) => b == 0 ? 0 : a / b;

        public void SetParent(Transform p) => SetParent(p, true);

        /// <summary>Moves under p (null: a root); keeps the world position, rotation and scale unless told not to.</summary>
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == m_parent) return;
            for (var t = p; t != null; t = t.m_parent)
                if (t == this) throw new InvalidOperationException("SetParent: " + name + " would become its own ancestor");
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            bool wasActive = m_gameObject.activeInHierarchy;
            m_parent?.m_children.Remove(this);
            m_parent = p;
            p?.m_children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                var ps = p == null ? Vector3.one : p.lossyScale;
                m_localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            if (wasActive != m_gameObject.activeInHierarchy) EngineLoop.Refresh(m_gameObject);
        }

        /// <summary>A descendant by name or by a path of direct-child names "a/b" (inactive ones too).</summary>
        public Transform Find(string path)
        {
            var t = this;
            foreach (var part in path.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform next = null;
                foreach (var c in t.m_children)
                    if (!c.m_destroyed && c.name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        /// <summary>AddComponent of a Transform type: a RectTransform takes the plain Transform's place.</summary>
        internal Transform ReplaceWith(Type type)
        {
            if (type.IsInstanceOfType(this)) return this;
            var n = (Transform)Activator.CreateInstance(type, true);
            n.m_gameObject = m_gameObject;
            n.m_parent = m_parent;
            n.m_localPosition = m_localPosition;
            n.m_localRotation = m_localRotation;
            n.m_localScale = m_localScale;
            n.m_children.AddRange(m_children);
            foreach (var c in m_children) c.m_parent = n;
            if (m_parent != null) m_parent.m_children[m_parent.m_children.IndexOf(this)] = n;
            m_gameObject.m_components[0] = n;
            m_gameObject.m_transform = n;
            m_children.Clear();
            m_parent = null;
            m_destroyed = true;
            return n;
        }
    }

    /// <summary>
    /// A UI transform. Its local position is in canvas pixels (anchors are taken as centred). The size
    /// is only stored.
    /// </summary>
    public sealed class RectTransform : Transform
    {
        public Vector2 sizeDelta;
    }

    /// <summary>Screen and UI conversions through a camera (the canvas is drawn in world space by that camera).</summary>
    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
            => cam == null ? (Vector2)worldPoint : (Vector2)cam.WorldToScreenPoint(worldPoint);

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            Vector3 world = cam == null ? (Vector3)screenPoint : cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, 0));
            if (cam != null) world.z = rect.position.z;
            localPoint = rect.InverseTransformPoint(world);
            return true;
        }
    }
}

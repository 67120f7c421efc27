// Headless stand-in of the Unity engine written for this project (no renderer): 2D colliders, queries and trigger messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Layers by name. The table is fixed: Unity's built-in layers, then the game's.</summary>
    public struct LayerMask
    {
        static readonly string[] s_names =
        {
            "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null,
            "Character", "Maps", "Building", "Tiles", "Window",
        };

        /// <summary>The layer's number, or -1 for an unknown name.</summary>
        public static int NameToLayer(string name) => Array.IndexOf(s_names, name);
    }

    /// <summary>
    /// A 2D collider. Its shape follows its transform (position, rotation, scale, parents included).
    /// Only enabled colliders on active objects take part.
    /// </summary>
    public abstract class Collider2D : Behaviour
    {
        public Vector2 offset;
        public bool isTrigger;
        [NonSerialized] internal bool m_effective;
        [NonSerialized] internal long m_serial;
        static long s_serial;

        internal override void OnEnabledChanged() => UpdateEffective();

        /// <summary>Notes when the collider becomes usable (the most recently enabled wins point queries).</summary>
        internal void UpdateEffective()
        {
            bool eff = !m_destroyed && m_enabled && m_gameObject.activeInHierarchy;
            if (eff && !m_effective) m_serial = ++s_serial;
            bool ended = !eff && m_effective;
            m_effective = eff;
            // A collider that is switched off ends its contacts now; switched on again, it enters anew.
            if (ended) Physics2D.Remove(this);
        }

        internal bool Usable => !m_destroyed && m_enabled && m_gameObject != null && m_gameObject.activeInHierarchy;

        /// <summary>World shape: a convex polygon (box).</summary>
        internal abstract Shape GetShape();
    }

    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;

        internal override Shape GetShape()
        {
            var t = transform;
            Vector2 h = size / 2f;
            return Shape.Polygon(new Vector2[]
            {
                t.TransformPoint(offset + new Vector2(-h.x, -h.y)),
                t.TransformPoint(offset + new Vector2(h.x, -h.y)),
                t.TransformPoint(offset + new Vector2(h.x, h.y)),
                t.TransformPoint(offset + new Vector2(-h.x, h.y)),
            });
        }
    }

    /// <summary>Accepted for fidelity; it changes nothing here (triggers need no rigidbody in this stand-in).</summary>
    public sealed class Rigidbody2D : Component
    {
        public bool isKinematic;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public float distance { get; internal set; }
        public static implicit operator bool(RaycastHit2D h) => h.collider != null;
    }

    /// <summary>Point, ray and box-sweep queries over the colliders; trigger enter/exit once a frame.</summary>
    public static class Physics2D
    {
        /// <summary>A collider containing the point (the most recently enabled one), or null.</summary>
        public static Collider2D OverlapPoint(Vector2 point)
        {
            Collider2D best = null;
            foreach (var c in EngineLoop.s_colliders)
                if (c.Usable && (best == null || c.m_serial > best.m_serial) && c.GetShape().Contains(point))
                    best = c;
            return best;
        }

        /// <summary>The nearest collider along the ray; one containing the origin is hit at distance 0.</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            var dir = direction.normalized;
            Collider2D best = null;
            float bestT = float.PositiveInfinity;
            foreach (var c in EngineLoop.s_colliders)
            {
                if (!c.Usable || !InMask(c, layerMask)) continue;
                float t = c.GetShape().RayHit(origin, dir, distance);
                if (t < bestT || (t == bestT && best != null && c.m_serial > best.m_serial)) { bestT = t; best = c; }
            }
            if (best == null) return default;
            return new RaycastHit2D { collider = best, distance = bestT };
        }

        /// <summary>Every collider touched by the box (size, rotated by angle degrees) swept from origin along direction.</summary>
        public static RaycastHit2D[] BoxCastAll(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance, int layerMask)
        {
            var dir = direction.normalized;
            var box = Shape.Box(origin, size, angle);
            var swept = Shape.Hull(box.Points, dir * distance);
            var hits = new List<RaycastHit2D>();
            foreach (var c in EngineLoop.s_colliders)
            {
                if (!c.Usable || !InMask(c, layerMask)) continue;
                var s = c.GetShape();
                if (!swept.Overlaps(s)) continue;
                float d = Mathf.Clamp(Vector2.Dot(s.Center - origin, dir), 0, distance);
                hits.Add(new RaycastHit2D { collider = c, distance = d });
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits.ToArray();
        }

        static bool InMask(Collider2D c, int mask) => (mask & (1 << c.m_gameObject.layer)) != 0;

        // ---- trigger messages ----

        static readonly HashSet<(Collider2D, Collider2D)> s_pairs = new HashSet<(Collider2D, Collider2D)>();

        internal static void Clear() => s_pairs.Clear();

        /// <summary>Sends OnTriggerEnter2D for new overlaps (at least one side a trigger) and OnTriggerExit2D for ended ones.</summary>
        internal static void Step()
        {
            var live = new List<(Collider2D col, Shape shape, Vector2 min, Vector2 max)>();
            foreach (var c in EngineLoop.s_colliders)
                if (c.Usable)
                {
                    var s = c.GetShape();
                    var (min, max) = s.Aabb();
                    live.Add((c, s, min, max));
                }
            live.Sort((a, b) => a.min.x.CompareTo(b.min.x));

            var now = new HashSet<(Collider2D, Collider2D)>();
            var entered = new List<(Collider2D, Collider2D)>();
            for (int i = 0; i < live.Count; i++)
            {
                var a = live[i];
                for (int j = i + 1; j < live.Count && live[j].min.x <= a.max.x; j++)
                {
                    var b = live[j];
                    if (!a.col.isTrigger && !b.col.isTrigger) continue;
                    if (a.col.m_gameObject == b.col.m_gameObject) continue;
                    if (b.min.y > a.max.y || a.min.y > b.max.y) continue;
                    if (!a.shape.Overlaps(b.shape)) continue;
                    var key = Key(a.col, b.col);
                    now.Add(key);
                    if (!s_pairs.Contains(key)) entered.Add(key);
                }
            }
            var exited = new List<(Collider2D, Collider2D)>();
            foreach (var p in s_pairs) if (!now.Contains(p)) exited.Add(p);
            s_pairs.Clear();
            s_pairs.UnionWith(now);
            exited.Sort(Order);
            entered.Sort(Order);
            foreach (var (a, b) in exited) { Send(a, b, "OnTriggerExit2D"); Send(b, a, "OnTriggerExit2D"); }
            foreach (var (a, b) in entered) { Send(a, b, "OnTriggerEnter2D"); Send(b, a, "OnTriggerEnter2D"); }
        }

        /// <summary>A collider being destroyed or switched off: its pairs end now, while both sides still exist.</summary>
        internal static void Remove(Collider2D c)
        {
            var gone = new List<(Collider2D, Collider2D)>();
            foreach (var p in s_pairs) if (p.Item1 == c || p.Item2 == c) gone.Add(p);
            foreach (var p in gone)
            {
                s_pairs.Remove(p);
                Send(p.Item1, p.Item2, "OnTriggerExit2D");
                Send(p.Item2, p.Item1, "OnTriggerExit2D");
            }
        }

        static (Collider2D, Collider2D) Key(Collider2D a, Collider2D b) => a.m_serial <= b.m_serial ? (a, b) : (b, a);
        static int Order((Collider2D, Collider2D) x, (Collider2D, Collider2D) y)
        {
            int c = x.Item1.m_serial.CompareTo(y.Item1.m_serial);
            return c != 0 ? c : x.Item2.m_serial.CompareTo(y.Item2.m_serial);
        }

        /// <summary>Trigger messages go to every script on the receiving object, enabled or not (as in Unity).</summary>
        static void Send(Collider2D self, Collider2D other, string message)
        {
            if (self.m_gameObject == null || self.m_gameObject.m_destroyed) return;
            foreach (var comp in self.m_gameObject.m_components.ToArray())
                if (comp is MonoBehaviour b && !b.m_destroyed) Messages.Send(b, message, other);
        }
    }

    /// <summary>A world-space shape: a convex polygon (counter-clockwise).</summary>
    internal sealed class Shape
    {
        internal Vector2[] Points;
        internal Vector2 Center;

        internal static Shape Polygon(Vector2[] pts)
        {
            // Mirrored scales turn the winding around; keep it counter-clockwise.
            float area = 0;
            for (int i = 0; i < pts.Length; i++) { var a = pts[i]; var b = pts[(i + 1) % pts.Length]; area += a.x * b.y - b.x * a.y; }
            if (area < 0) Array.Reverse(pts);
            var c = Vector2.zero;
            foreach (var p in pts) c += p;
            return new Shape { Points = pts, Center = c / pts.Length };
        }

        internal static Shape Box(Vector2 center, Vector2 size, float angleDeg)
        {
            var q = Quaternion.Euler(0, 0, angleDeg);
            Vector2 h = size / 2f;
            return Polygon(new Vector2[]
            {
                center + (Vector2)(q * new Vector3(-h.x, -h.y)), center + (Vector2)(q * new Vector3(h.x, -h.y)),
                center + (Vector2)(q * new Vector3(h.x, h.y)), center + (Vector2)(q * new Vector3(-h.x, h.y)),
            });
        }

        /// <summary>The convex hull of the points and the points moved by delta (a swept polygon).</summary>
        internal static Shape Hull(Vector2[] pts, Vector2 delta)
        {
            var all = new List<Vector2>(pts);
            foreach (var p in pts) all.Add(p + delta);
            all.Sort((a, b) => a.x != b.x ? a.x.CompareTo(b.x) : a.y.CompareTo(b.y));
            var hull = new List<Vector2>();
            for (int pass = 0; pass < 2; pass++)
            {
                int start = hull.Count;
                for (int k = 0; k < all.Count; k++)
                {
                    var p = pass == 0 ? all[k] : all[all.Count - 1 - k];
                    while (hull.Count >= start + 2 && Cross(hull[hull.Count - 2], hull[hull.Count - 1], p) <= 1e-12f) hull.RemoveAt(hull.Count - 1);
                    hull.Add(p);
                }
                hull.RemoveAt(hull.Count - 1);
            }
            if (hull.Count < 3) return Polygon(pts);
            return Polygon(hull.ToArray());
        }

        static float Cross(Vector2 o, Vector2 a, Vector2 b) => (a.x - o.x) * (b.y - o.y) - (a.y - o.y) * (b.x - o.x);

        internal (Vector2, Vector2) Aabb()
        {
            Vector2 min = Points[0], max = Points[0];
            foreach (var p in Points)
            {
                min = new Vector2(Math.Min(min.x, p.x), Math.Min(min.y, p.y));
                max = new Vector2(Math.Max(max.x, p.x), Math.Max(max.y, p.y));
            }
            return (min, max);
        }

        /// <summary>Inside or on the edge.</summary>
        internal bool Contains(Vector2 p)
        {
            for (int i = 0; i < Points.Length; i++)
                if (Cross(Points[i], Points[(i + 1) % Points.Length], p) < -1e-7f) return false;
            return true;
        }

        /// <summary>Whether the interiors overlap (shapes that only touch do not).</summary>
        internal bool Overlaps(Shape o)
        {
            const float eps = 1e-5f;
            return !Separated(this, o, eps) && !Separated(o, this, eps);
        }

        /// <summary>Separating-axis test over a's edge normals.</summary>
        static bool Separated(Shape a, Shape b, float eps)
        {
            for (int i = 0; i < a.Points.Length; i++)
            {
                var e = a.Points[(i + 1) % a.Points.Length] - a.Points[i];
                var n = new Vector2(-e.y, e.x).normalized;
                float aMin = float.MaxValue, aMax = float.MinValue, bMin = float.MaxValue, bMax = float.MinValue;
                foreach (var p in a.Points) { float d = Vector2.Dot(p, n); aMin = Math.Min(aMin, d); aMax = Math.Max(aMax, d); }
                foreach (var p in b.Points) { float d = Vector2.Dot(p, n); bMin = Math.Min(bMin, d); bMax = Math.Max(bMax, d); }
                if (aMax <= bMin + eps || bMax <= aMin + eps) return true;
            }
            return false;
        }

        /// <summary>Distance along the ray to the shape (0 when the origin is inside), or +infinity beyond maxDistance.</summary>
        internal float RayHit(Vector2 o, Vector2 dir, float maxDistance)
        {
            if (Contains(o)) return 0f;
            float best = float.PositiveInfinity;
            for (int i = 0; i < Points.Length; i++)
            {
                Vector2 a = Points[i], e = Points[(i + 1) % Points.Length] - a;
                float den = dir.x * e.y - dir.y * e.x;
                if (Math.Abs(den) < 1e-12f) continue;
                var ao = a - o;
                float t = (ao.x * e.y - ao.y * e.x) / den;
                float u = (ao.x * dir.y - ao.y * dir.x) / den;
                if (t >= 0 && u >= 0 && u <= 1) best = Math.Min(best, t);
            }
            return best <= maxDistance ? best : float.PositiveInfinity;
        }
    }
}

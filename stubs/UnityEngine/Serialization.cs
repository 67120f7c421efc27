// Headless stand-in of the Unity engine written for this project (no renderer): Unity's serialization rules,
// used by Instantiate (cloning a hierarchy) and JsonUtility.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>Which fields Unity serializes: public, not static/readonly/[NonSerialized], of a serializable type.</summary>
    internal static class SerializedFields
    {
        static readonly Dictionary<Type, FieldInfo[]> s_cache = new Dictionary<Type, FieldInfo[]>();
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>The serialized fields of a script or [Serializable] type, base classes first (engine bases excluded).</summary>
        internal static FieldInfo[] Of(Type type)
        {
            if (s_cache.TryGetValue(type, out var f)) return f;
            var chain = new List<Type>();
            for (var t = type; t != null && t != typeof(object) && !IsEngine(t); t = t.BaseType) chain.Insert(0, t);
            var list = new List<FieldInfo>();
            foreach (var t in chain)
                foreach (var fi in t.GetFields(Flags))
                    if (IsSerialized(fi)) list.Add(fi);
            return s_cache[type] = list.ToArray();
        }

        /// <summary>
        /// Only public fields count in this stub; Unity also serializes non-public fields marked
        /// [SerializeField], which are left out here.
        /// </summary>
        internal static bool IsSerialized(FieldInfo fi) =>
            !fi.IsStatic && !fi.IsInitOnly && !fi.IsLiteral && !fi.IsDefined(typeof(NonSerializedAttribute), false)
            && fi.IsPublic
            && IsSerializable(fi.FieldType, true);

        /// <summary>A type of this engine stand-in (everything is compiled into one assembly, so by namespace).</summary>
        internal static bool IsEngine(Type t) => t.Namespace != null && (t.Namespace == "UnityEngine" || t.Namespace.StartsWith("UnityEngine."));

        internal static bool IsUnityStruct(Type t) =>
            t == typeof(Vector2) || t == typeof(Vector3) || t == typeof(Quaternion) || t == typeof(Color) || t == typeof(Rect) || t == typeof(Bounds);

        internal static bool IsSerializable(Type t, bool allowCollection)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || IsUnityStruct(t) || typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Events.UnityEventBase).IsAssignableFrom(t)) return true;
            if (t.IsArray) return allowCollection && t.GetArrayRank() == 1 && IsSerializable(t.GetElementType(), false);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return allowCollection && IsSerializable(t.GetGenericArguments()[0], false);
            return IsCustom(t);
        }

        /// <summary>A [Serializable] class or struct of the game (not a system type such as Dictionary, nor a delegate).</summary>
        internal static bool IsCustom(Type t) =>
            t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !typeof(Delegate).IsAssignableFrom(t)
            && !(t.Namespace != null && t.Namespace.StartsWith("System")) && !IsEngine(t) && !t.IsGenericTypeDefinition;

        internal static object New(Type t)
        {
            if (t.IsValueType) return Activator.CreateInstance(t);
            return t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true)
                : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
        }
    }

    /// <summary>Object.Instantiate: clones a GameObject hierarchy and its components' fields.</summary>
    internal static class Cloner
    {
        static readonly Type[] s_bookkeeping = { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform) };

        internal static GameObject Clone(GameObject srcGo, Vector3? pos, Quaternion? rot)
        {
            if (srcGo == null) throw new ArgumentException("The Object you want to instantiate is null.");

            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component src, Component dst)>();
            var root = CloneTree(srcGo, map, pairs);
            root.name = srcGo.name + "(Clone)";
            foreach (var (src, dst) in pairs) CopyFields(src, dst, map);

            // Place it while inactive, so that nothing wakes before it is in place.
            bool active = root.m_activeSelf;
            root.m_activeSelf = false;
            var t = root.m_transform;
            var srcT = srcGo.m_transform;
            if (pos.HasValue)
            {
                t.position = pos.Value;
                t.rotation = rot.Value;
            }
            else
            {
                t.position = srcT.position;
                t.rotation = srcT.rotation;
            }
            root.m_activeSelf = active;

            foreach (var (_, dst) in pairs)
                if (dst is MonoBehaviour b) EngineLoop.s_behaviours.Add(b);
            EngineLoop.Refresh(root);
            return root;
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(src.name) { tag = src.tag, layer = src.layer };
            go.m_activeSelf = src.m_activeSelf;
            map[src] = go;
            var st = src.m_transform;
            var t = st.GetType() == typeof(Transform) ? go.m_transform : go.m_transform.ReplaceWith(st.GetType());
            t.m_localPosition = st.m_localPosition;
            t.m_localRotation = st.m_localRotation;
            t.m_localScale = st.m_localScale;
            map[st] = t;
            pairs.Add((st, t));
            foreach (var c in src.m_components)
            {
                if (c is Transform || c.m_destroyed) continue;
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(n);
                map[c] = n;
                pairs.Add((c, n));
            }
            foreach (var child in st.m_children)
            {
                if (child.m_destroyed) continue;
                var cgo = CloneTree(child.m_gameObject, map, pairs);
                cgo.m_transform.m_parent = t;
                t.m_children.Add(cgo.m_transform);
            }
            return go;
        }

        /// <summary>
        /// Engine components keep all their state; scripts get only the fields Unity serializes (the rest
        /// keep their initializers). References into the cloned hierarchy point at the clone's parts.
        /// </summary>
        static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            if (src is Behaviour sb) ((Behaviour)dst).m_enabled = sb.m_enabled;
            for (var t = src.GetType(); t != null && Array.IndexOf(s_bookkeeping, t) < 0; t = t.BaseType)
            {
                bool engine = SerializedFields.IsEngine(t);
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (engine) { if (!f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsInitOnly) f.SetValue(dst, CopyAny(f.GetValue(src), map)); }
                    else if (SerializedFields.IsSerialized(f)) f.SetValue(dst, CopySerialized(f.GetValue(src), f.FieldType, map, 0));
                }
            }
        }

        /// <summary>Engine state: collections are copied, Object references and delegate targets remapped.</summary>
        internal static object CopyAny(object v, Dictionary<Object, Object> map)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case string _: return v;
                case Events.UnityEventBase e: return e.CloneFor(map);
                case Delegate d: return Remap(d, map);
                case Array a:
                {
                    var copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) copy.SetValue(CopyAny(a.GetValue(i), map), i);
                    return copy;
                }
                case IList l when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
                {
                    var copy = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var x in l) copy.Add(CopyAny(x, map));
                    return copy;
                }
                default: return v;
            }
        }

        /// <summary>A delegate whose target is in the cloned hierarchy is bound to the clone's counterpart.</summary>
        internal static Delegate Remap(Delegate d, Dictionary<Object, Object> map)
        {
            Delegate result = null;
            foreach (var one in d.GetInvocationList())
            {
                var n = one.Target is Object o && map.TryGetValue(o, out var m) ? Delegate.CreateDelegate(one.GetType(), m, one.Method) : one;
                result = Delegate.Combine(result, n);
            }
            return result;
        }

        /// <summary>Script state, as Unity's serializer would carry it.</summary>
        static object CopySerialized(object v, Type type, Dictionary<Object, Object> map, int depth)
        {
            // A null value stays null in the copy, so a null field of a [Serializable] class stays
            // null on the clone; Unity's serializer does not keep null for such fields and gives
            // the clone a new default instance.
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            if (v is string || type.IsPrimitive || type.IsEnum || SerializedFields.IsUnityStruct(type)) return v;
            if (v is Events.UnityEventBase e) return e.CloneFor(map);
            if (depth > 10) return null;
            if (v is Array a)
            {
                var et = type.GetElementType();
                var copy = Array.CreateInstance(et, a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(CopySerialized(a.GetValue(i), et, map, depth + 1), i);
                return copy;
            }
            if (v is IList l)
            {
                var et = type.GetGenericArguments()[0];
                var copy = (IList)Activator.CreateInstance(type);
                foreach (var x in l) copy.Add(CopySerialized(x, et, map, depth + 1));
                return copy;
            }
            var vt = v.GetType();
            var n = SerializedFields.New(vt);
            foreach (var f in SerializedFields.Of(vt)) f.SetValue(n, CopySerialized(f.GetValue(v), f.FieldType, map, depth + 1));
            return n;
        }
    }

    /// <summary>JsonUtility's reader and writer.</summary>
    internal static class Json
    {
        internal static string Write(object obj)
        {
            if (obj == null) return "";
            var sb = new StringBuilder();
            WriteObject(sb, obj, 0);
            return sb.ToString();
        }

        static void WriteObject(StringBuilder sb, object obj, int depth)
        {
            sb.Append('{');
            bool first = true;
            foreach (var f in SerializedFields.Of(obj.GetType()))
            {
                if (!first) sb.Append(',');
                first = false;
                WriteString(sb, f.Name);
                sb.Append(":");
                WriteValue(sb, f.GetValue(obj), f.FieldType, depth + 1);
            }
            sb.Append('}');
        }

        static void WriteValue(StringBuilder sb, object v, Type type, int depth)
        {
            if (type == typeof(string)) { WriteString(sb, (string)v ?? ""); return; }
            if (type.IsEnum) { sb.Append(Convert.ToInt64(v).ToString(CultureInfo.InvariantCulture)); return; }
            if (type == typeof(bool)) { sb.Append((bool)v ? "true" : "false"); return; }
            if (type == typeof(float)) { sb.Append(((float)v).ToString("R", CultureInfo.InvariantCulture)); return; }
            if (type == typeof(double)) { sb.Append(((double)v).ToString("R", CultureInfo.InvariantCulture)); return; }
            if (type == typeof(char)) { sb.Append((int)(char)v); return; }
            if (type.IsPrimitive) { sb.Append(Convert.ToString(v, CultureInfo.InvariantCulture)); return; }
            // Every Object reference is written with instance ID 0 in this stub; Unity writes the
            // referenced object's own instance ID.
            if (typeof(Object).IsAssignableFrom(type)) { sb.Append("{\"instanceID\":0}"); return; }
            if (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
            {
                var et = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                sb.Append('[');
                bool first = true;
                if (v != null)
                    foreach (var x in (IEnumerable)v)
                    {
                        if (!first) sb.Append(',');
                        first = false;
                        WriteValue(sb, x, et, depth + 1);
                    }
                sb.Append(']');
                return;
            }
            if (depth > 10) { sb.Append("{}"); return; }
            WriteObject(sb, v ?? SerializedFields.New(type), depth);
        }

        static void WriteString(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c < 0x20) sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }

        internal static object Read(string json, Type type)
        {
            if (string.IsNullOrWhiteSpace(json)) return type.IsValueType ? Activator.CreateInstance(type) : null;
            using (var doc = JsonDocument.Parse(json))
            {
                if (doc.RootElement.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON must represent an object type.");
                var obj = SerializedFields.New(type);
                ReadInto(doc.RootElement, obj);
                return obj;
            }
        }

        static void ReadInto(JsonElement e, object obj)
        {
            foreach (var f in SerializedFields.Of(obj.GetType()))
            {
                if (e.TryGetProperty(f.Name, out var v)) f.SetValue(obj, ReadValue(v, f.FieldType, f.GetValue(obj)));
            }
        }

        static object ReadValue(JsonElement v, Type type, object current)
        {
            if (type == typeof(string)) return v.ValueKind == JsonValueKind.String ? v.GetString() : current;
            if (type.IsEnum) return v.ValueKind == JsonValueKind.Number ? Enum.ToObject(type, v.GetInt64()) : current;
            if (type == typeof(bool))
                return v.ValueKind == JsonValueKind.True ? true : v.ValueKind == JsonValueKind.False ? false : current;
            if (type.IsPrimitive)
            {
                if (v.ValueKind != JsonValueKind.Number) return current;
                if (type == typeof(float) || type == typeof(double)) return Convert.ChangeType(v.GetDouble(), type, CultureInfo.InvariantCulture);
                if (type == typeof(ulong)) return v.GetUInt64();
                return Convert.ChangeType(v.TryGetInt64(out var l) ? l : (long)v.GetDouble(), type, CultureInfo.InvariantCulture);
            }
            if (typeof(Object).IsAssignableFrom(type)) return current;
            if (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
            {
                if (v.ValueKind != JsonValueKind.Array) return current;
                var et = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                var items = new List<object>();
                foreach (var x in v.EnumerateArray()) items.Add(ReadValue(x, et, et.IsValueType ? Activator.CreateInstance(et) : null));
                if (type.IsArray)
                {
                    var a = Array.CreateInstance(et, items.Count);
                    for (int i = 0; i < items.Count; i++) a.SetValue(items[i], i);
                    return a;
                }
                var l = (IList)Activator.CreateInstance(type);
                foreach (var x in items) l.Add(x);
                return l;
            }
            if (v.ValueKind != JsonValueKind.Object) return current;
            var obj = current ?? SerializedFields.New(type);
            ReadInto(v, obj);
            return obj;
        }
    }
}

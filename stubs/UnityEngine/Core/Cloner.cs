// Stand-in for the Unity engine's Instantiate copying: clones a GameObject tree with its components and serialized fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    static class Cloner
    {
        sealed class RefComparer : IEqualityComparer<Object>
        {
            public bool Equals(Object a, Object b) { return ReferenceEquals(a, b); }
            public int GetHashCode(Object o) { return RuntimeHelpers.GetHashCode(o); }
        }

        const int MaxDepth = 10;

        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (ReferenceEquals(original, null) || original.m_Destroyed)
                throw new ArgumentException("The Object you want to instantiate is null.");

            GameObject srcRoot = original as GameObject;
            if (srcRoot == null && original is Component) srcRoot = ((Component)original).gameObject;
            if (srcRoot == null)
            {
                return original.CloneAsset();
            }

            var map = new Dictionary<Object, Object>(new RefComparer());
            var pairs = new List<KeyValuePair<Component, Component>>();
            GameObject root = CopyTree(srcRoot, map, pairs);
            root.name = srcRoot.name + "(Clone)";
            foreach (var p in pairs) CopyFields(p.Key, p.Value, map);

            Transform t = root.transform;
            if (worldPositionStays && srcRoot.transform.parent != null)
            {
                t.m_LocalRotation = srcRoot.transform.rotation;
                t.m_LocalScale = srcRoot.transform.lossyScale;
                t.localPosition = srcRoot.transform.position;
            }
            if (parent != null) t.SetParent(parent, worldPositionStays);
            if (position.HasValue) t.position = position.Value;
            if (rotation.HasValue) t.rotation = rotation.Value;

            Engine.AddToScene(root);
            return map[original];
        }

        static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            var dst = new GameObject(src.name, false);
            dst.m_ActiveSelf = src.m_ActiveSelf;
            dst.tag = src.tag;
            dst.layer = src.layer;
            dst.isStatic = src.isStatic;
            dst.hideFlags = src.hideFlags;
            map[src] = dst;
            foreach (var c in src.m_Components)
            {
                if (c.m_Destroyed) continue;
                var st = c as Transform;
                if (st != null)
                {
                    var srt = st as RectTransform;
                    if (srt != null)
                    {
                        var drt = (RectTransform)dst.AttachComponent(typeof(RectTransform), false);
                        drt.CopyLayoutFrom(srt);
                    }
                    dst.transform.m_LocalPosition = st.m_LocalPosition;
                    dst.transform.m_LocalRotation = st.m_LocalRotation;
                    dst.transform.m_LocalScale = st.m_LocalScale;
                    map[st] = dst.transform;
                    continue;
                }
                var dc = (Component)Activator.CreateInstance(c.GetType(), true);
                dc.m_GameObject = dst;
                dst.m_Components.Add(dc);
                var sb = c as Behaviour;
                if (sb != null) ((Behaviour)dc).EnabledField = sb.EnabledField;
                map[c] = dc;
                pairs.Add(new KeyValuePair<Component, Component>(c, dc));
            }
            foreach (var child in src.transform.m_Children)
            {
                var dchild = CopyTree(child.gameObject, map, pairs);
                dchild.transform.m_Parent = dst.transform;
                dst.transform.m_Children.Add(dchild.transform);
            }
            return dst;
        }

        static bool IsEngineType(Type t) { return t.Assembly == typeof(Object).Assembly; }

        static bool IsStopType(Type t)
        {
            return t == null || t == typeof(MonoBehaviour) || t == typeof(Behaviour) || t == typeof(Component) || t == typeof(Object) || t == typeof(object);
        }

        /// <summary>
        /// Fields the engine would serialize: public or [SerializeField], not static, readonly or [NonSerialized];
        /// the stand-in's own engine classes keep all their instance fields.
        /// </summary>
        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; !IsStopType(t); t = t.BaseType)
            {
                bool engine = IsEngineType(t);
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) continue;
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (!engine && !f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
                    if (!IsSerializableType(f.FieldType, 0)) continue;
                    yield return f;
                }
            }
        }

        /// <summary>
        /// Allowing nesting up to depth 2 accepts jagged arrays and lists of lists, such as int[][]
        /// or List&lt;List&lt;int&gt;&gt;. Unity's serializer skips those fields.
        /// </summary>
        internal static bool IsSerializableType(Type t, int depth)
        {
            if (depth > 2) return false;
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType(), depth + 1);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0], depth + 1);
            if (t.IsInterface || t.IsAbstract || t.IsGenericTypeDefinition) return false;
            if (IsEngineType(t) && t.IsValueType) return true;
            return t.IsSerializable && !t.IsGenericType;
        }

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            foreach (var f in SerializedFields(src.GetType()))
                f.SetValue(dst, CloneValue(f.GetValue(src), map, 0));
        }

        static object CloneValue(object v, Dictionary<Object, Object> map, int depth)
        {
            // A null value stays null in the clone. Unity's serializer has no null for plain
            // serializable classes, so it gives such a field a new default instance.
            if (v == null) return null;
            var o = v as Object;
            if (o != null)
            {
                Object mapped;
                return map.TryGetValue(o, out mapped) ? mapped : o;
            }
            // The copy is driven by the value's runtime type, so a derived object in a base-typed
            // field stays derived. For plain fields without [SerializeReference], Unity serializes
            // by the field's declared type.
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is decimal) return v;
            if (v is Delegate) return null;
            if (depth >= MaxDepth) return null;
            var arr = v as Array;
            if (arr != null)
            {
                var copy = Array.CreateInstance(t.GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++) copy.SetValue(CloneValue(arr.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                if (!typeof(Delegate).IsAssignableFrom(t.GetGenericArguments()[0]))
                    foreach (var item in (IList)v) list.Add(CloneValue(item, map, depth + 1));
                return list;
            }
            if (t.IsValueType)
            {
                if (IsEngineType(t)) return v;
                // The boxed copy starts with all of the source's fields, so fields that are not
                // serialized keep their source values. In a Unity clone those fields would be left
                // at their defaults.
                object boxed = v;
                foreach (var f in SerializedFields(t)) f.SetValue(boxed, CloneValue(f.GetValue(v), map, depth + 1));
                return boxed;
            }
            if (!IsSerializableType(t, 0)) return null;
            object inst = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true)
                : FormatterServicesShim.GetUninitializedObject(t);
            foreach (var f in SerializedFields(t)) f.SetValue(inst, CloneValue(f.GetValue(v), map, depth + 1));
            return inst;
        }
    }

    static class FormatterServicesShim
    {
        internal static object GetUninitializedObject(Type t) { return System.Runtime.Serialization.FormatterServices.GetUninitializedObject(t); }
    }
}

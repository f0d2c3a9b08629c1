// Stand-in for the Unity engine's prefab assets: blank placeholder prefabs built in code for a component type.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Makes placeholder prefabs, since the game's prefabs are not available. A placeholder is a GameObject that
    /// stays out of the scene (like a prefab asset: no messages, not found by Find) and carries one component of the
    /// given type. Its serialized reference fields (public or [SerializeField]) of engine-object types are filled one
    /// level deep, as the engine's loading would leave them: GameObject and component fields with blank child objects
    /// named after the field, other engine objects (Sprite, Material, ...) with blank instances; arrays and lists
    /// become empty, strings empty and serializable classes new instances (their own strings, arrays and classes filled the same way). Instantiate it to get a live copy.
    /// </summary>
    public static class PlaceholderPrefab
    {
        public static GameObject Create<T>() where T : Component { return Create(typeof(T), false); }

        public static GameObject Create<T>(bool rectTransform) where T : Component { return Create(typeof(T), rectTransform); }

        public static GameObject Create(Type componentType) { return Create(componentType, false); }

        /// <summary>A placeholder prefab named after the type; rectTransform gives it (and its blank children) RectTransforms, for UI prefabs.</summary>
        public static GameObject Create(Type componentType, bool rectTransform) { return Create(componentType, rectTransform, 1); }

        /// <summary>As Create, with the blank components' own fields filled too, down to depth levels (1: the prefab's component only).</summary>
        public static GameObject Create(Type componentType, bool rectTransform, int depth)
        {
            var root = NewObject(componentType.Name, rectTransform);
            Component c = componentType == typeof(Transform) || componentType == typeof(RectTransform)
                ? root.transform
                : root.AttachComponent(componentType, false);
            if (c == null) return root;
            Fill(c, root, rectTransform, depth);
            return root;
        }

        /// <summary>Adds a component of the given type to an object and fills its fields as Create does: a link component on a scene object.</summary>
        public static Component AddFilled(GameObject target, Type componentType)
        {
            var c = target.AddComponent(componentType);
            Fill(c, target, target.transform is RectTransform, 1);
            return c;
        }

        static GameObject NewObject(string name, bool rectTransform)
        {
            var go = new GameObject(name, false);
            if (rectTransform) go.AttachComponent(typeof(RectTransform), false);
            return go;
        }

        static void Fill(Component c, GameObject root, bool rectTransform, int depth)
        {
            foreach (var f in Cloner.SerializedFields(c.GetType()))
            {
                if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
                // A toggle belongs to no group unless the editor gave it one.
                if (f.FieldType == typeof(UI.ToggleGroup)) continue;
                if (f.GetValue(c) != null && !(f.GetValue(c) is Object && !(Object)f.GetValue(c))) continue;
                object blank = Blank(f.FieldType, f.Name, root, rectTransform, depth);
                if (blank != null) f.SetValue(c, blank);
            }
        }

        static object Blank(Type t, string name, GameObject root, bool rectTransform, int depth)
        {
            if (t == typeof(string)) return string.Empty;
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(t);
            if (t == typeof(GameObject))
            {
                var go = NewObject(name, rectTransform);
                go.transform.SetParent(root.transform, false);
                return go;
            }
            if (typeof(Component).IsAssignableFrom(t))
            {
                if (t.IsAbstract) return null;
                var go = NewObject(name, rectTransform || t == typeof(RectTransform));
                go.transform.SetParent(root.transform, false);
                if (t == typeof(Transform) || t == typeof(RectTransform)) return go.transform;
                var c = go.AttachComponent(t, false);
                if (c != null && depth > 1) Fill(c, go, rectTransform, depth - 1);
                return c;
            }
            if (typeof(Object).IsAssignableFrom(t))
            {
                if (t.IsAbstract) return null;
                if (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) return null;
                var o = (Object)Activator.CreateInstance(t, true);
                o.name = name;
                return o;
            }
            if (!t.IsValueType && Cloner.IsSerializableType(t, 0) && t.GetConstructor(Type.EmptyTypes) != null)
                return NewPlain(t, 0);
            return null;
        }

        /// <summary>What the engine's serializer gives a new component: its null serializable class fields (public or [SerializeField]) get new instances; field initializers stay.</summary>
        internal static void NewClasses(Component c)
        {
            foreach (var f in Cloner.SerializedFields(c.GetType()))
            {
                if ((f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && f.GetValue(c) == null && IsPlainClass(f.FieldType))
                    f.SetValue(c, NewPlain(f.FieldType, 0));
            }
        }

        /// <summary>A class the serializer makes new for a null field: no string, array, list or engine object, with a parameterless constructor.</summary>
        static bool IsPlainClass(Type t)
        {
            return !t.IsValueType && t != typeof(string) && !t.IsArray && !t.IsGenericType && !typeof(Object).IsAssignableFrom(t)
                && t.GetConstructor(Type.EmptyTypes) != null;
        }

        /// <summary>A serializable class as the engine loads it: strings empty, arrays and lists empty, nested classes new; engine object references stay null.</summary>
        static object NewPlain(Type t, int level)
        {
            var o = Activator.CreateInstance(t);
            if (level >= 7) return o;
            foreach (var f in Cloner.SerializedFields(t))
            {
                if (f.GetValue(o) != null) continue;
                var ft = f.FieldType;
                object v = null;
                if (ft == typeof(string)) v = string.Empty;
                else if (ft.IsArray) v = Array.CreateInstance(ft.GetElementType(), 0);
                else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) v = Activator.CreateInstance(ft);
                else if (IsPlainClass(ft)) v = NewPlain(ft, level + 1);
                if (v != null) f.SetValue(o, v);
            }
            return o;
        }
    }
}

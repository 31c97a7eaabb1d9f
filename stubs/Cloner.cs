// Stand-in for the engine's serializer as the game meets it: default values of serialized fields
// and Instantiate's copy of an object and its children.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    static class Cloner
    {
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        // Serialized: public or [SerializeField], not [NonSerialized]; the stand-in's own state too.
        static FieldInfo[] SerializedFields(Type type)
        {
            if (fieldCache.TryGetValue(type, out var fields)) return fields;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute)) || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (f.IsPublic || f.IsDefined(typeof(SerializeField)) || t.Assembly == typeof(Object).Assembly) list.Add(f);
                }
            return fieldCache[type] = list.ToArray();
        }

        static bool IsPlainSerializable(Type t)
        {
            return t.IsClass && !t.IsAbstract && t.IsSerializable && !typeof(Object).IsAssignableFrom(t)
                && t != typeof(string) && !t.IsArray && t.GetConstructor(Type.EmptyTypes) != null;
        }

        // Leaves no serialized string, list, array or [Serializable] class null, as the engine does.
        internal static void FillDefaults(object target, int depth)
        {
            // Stops below 8 levels of nesting, leaving deeper fields null, unlike Unity, whose
            // serializer goes down to a depth of 10.
            if (depth > 7) return;
            foreach (var f in SerializedFields(target.GetType()))
            {
                var t = f.FieldType;
                var value = f.GetValue(target);
                if (value == null)
                {
                    if (t == typeof(string)) value = "";
                    else if (t.IsArray) value = Array.CreateInstance(t.GetElementType(), 0);
                    else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) value = Activator.CreateInstance(t);
                    else if (IsPlainSerializable(t)) value = Activator.CreateInstance(t);
                    else continue;
                    f.SetValue(target, value);
                }
                if (IsPlainSerializable(t)) FillDefaults(value, depth + 1);
            }
        }

        internal static Object Instantiate(Object original, Transform parent, bool placed, Vector3 position, Quaternion rotation)
        {
            if (original is ScriptableObject)
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, new Dictionary<Object, Object>());
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var sourceRoot = original is Component c ? c.gameObject : (GameObject)original;
            var map = new Dictionary<Object, Object>();
            var pairs = new List<(GameObject src, GameObject dst)>();
            var root = CloneTree(sourceRoot, null, map, pairs);
            foreach (var (src, dst) in pairs)
                for (int i = 0; i < src.components.Count; i++)
                    CopyFields(src.components[i], dst.components[i], map);
            root.name = sourceRoot.name + "(Clone)";
            if ((object)parent == null && !placed)
            {
                root.transform.localPosition = sourceRoot.transform.position;
                root.transform.localRotation = sourceRoot.transform.rotation;
            }
            if ((object)parent != null) root.transform.SetParentRaw(parent);
            if (placed)
            {
                root.transform.position = position;
                root.transform.rotation = rotation;
            }
            foreach (var (src, dst) in pairs) dst._activeSelf = src._activeSelf;
            if (root.activeInHierarchy) Engine.ActiveChanged(root, false);
            return map[original];
        }

        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map, List<(GameObject, GameObject)> pairs)
        {
            var dst = new GameObject(src.name, src.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            dst._activeSelf = false;
            dst.layer = src.layer;
            dst.tag = src.tag;
            if ((object)parent != null) dst.transform.SetParentRaw(parent);
            map[src] = dst;
            map[src.transform] = dst.transform;
            foreach (var c in src.components)
            {
                if (c is Transform) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy._go = dst;
                dst.components.Add(copy);
                Engine.Register(copy);
                map[c] = copy;
            }
            pairs.Add((src, dst));
            foreach (var child in src.transform.children) CloneTree(child.gameObject, dst.transform, map, pairs);
            return dst;
        }

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            foreach (var f in SerializedFields(src.GetType()))
                f.SetValue(dst, CopyValue(f.GetValue(src), map, 0));
        }

        static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            if (value == null) return null;
            if (value is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
            var t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string || t.Assembly == typeof(Object).Assembly && t.IsValueType) return value;
            // Past 8 levels, the original object is shared with the copy instead of duplicated,
            // unlike Unity, which copies serialized data down to a depth of 10.
            if (depth > 7) return value;
            if (value is Array array)
            {
                var copy = Array.CreateInstance(t.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (value is IList list && t.IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(t);
                foreach (var item in list) copy.Add(CopyValue(item, map, depth + 1));
                return copy;
            }
            if (t.IsValueType || IsPlainSerializable(t))
            {
                var copy = t.IsValueType ? Activator.CreateInstance(t) : Activator.CreateInstance(t, true);
                foreach (var f in SerializedFields(t)) f.SetValue(copy, CopyValue(f.GetValue(value), map, depth + 1));
                return copy;
            }
            // A reference to any other class, one that is neither an Object nor a plain
            // serializable class, is shared with the copy. In Unity such a field isn't serialized,
            // so the clone keeps its own initial value.
            return value;
        }
    }
}

// Stand-in for Unity's serialization as Instantiate and the prefab files use it, written for this
// project; not Unity's code. Serialized fields are the public and [SerializeField] instance fields
// of serializable types; a serialized array, list, string or [Serializable] class is never null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Serialization
    {
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        internal static FieldInfo[] SerializedFields(Type type)
        {
            FieldInfo[] result;
            if (fieldCache.TryGetValue(type, out result)) return result;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component)
                 && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(Transform); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) continue;
                    if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    if (!IsSerializable(f.FieldType)) continue;
                    list.Add(f);
                }
            }
            return fieldCache[type] = list.ToArray();
        }

        /// <summary>A new object of a serialized class, as Unity makes one (a constructor with arguments is skipped).</summary>
        internal static object New(Type t)
        {
            if (t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(t, true);
            var o = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
            FillDefaults(o);
            return o;
        }

        internal static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            // Through this recursion an array or List whose elements are themselves arrays or
            // Lists also counts as serializable here, unlike Unity, which does not serialize
            // nested containers or jagged arrays.
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
            if (t.IsGenericType || typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract) return false;
            if (t.Namespace == "UnityEngine" && t.IsValueType) return true;
            return t.IsSerializable && !typeof(IDictionary).IsAssignableFrom(t);
        }

        static bool IsPlainClass(Type t)
        {
            return t.IsClass && t != typeof(string) && !t.IsArray && !typeof(Object).IsAssignableFrom(t)
                   && !(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>));
        }

        /// <summary>Gives null serialized strings, arrays, lists and plain classes their empty values.</summary>
        internal static void FillDefaults(object target, int depth = 0)
        {
            if (depth > 6) return;
            foreach (var f in SerializedFields(target.GetType()))
            {
                var t = f.FieldType;
                var v = f.GetValue(target);
                if (v != null)
                {
                    if (IsPlainClass(t)) FillDefaults(v, depth + 1);
                    continue;
                }
                if (t == typeof(string)) f.SetValue(target, "");
                else if (t.IsArray) f.SetValue(target, Array.CreateInstance(t.GetElementType(), 0));
                else if (t.IsGenericType) f.SetValue(target, Activator.CreateInstance(t));
                else if (IsPlainClass(t) && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                {
                    var o = Activator.CreateInstance(t, true);
                    f.SetValue(target, o);
                    FillDefaults(o, depth + 1);
                }
            }
        }

        /// <summary>Copies the serialized fields; references to objects of the copied tree go to their copies.</summary>
        internal static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (var f in SerializedFields(from.GetType()))
                f.SetValue(to, CopyValue(f.GetValue(from), f.FieldType, map));
        }

        static object CopyValue(object v, Type t, Dictionary<Object, Object> map)
        {
            if (v == null) return null;
            var o = v as Object;
            if (o != null) { Object copy; return map.TryGetValue(o, out copy) ? copy : o; }
            if (t.IsArray)
            {
                var src = (Array)v;
                var dst = Array.CreateInstance(t.GetElementType(), src.Length);
                for (int i = 0; i < src.Length; i++) dst.SetValue(CopyValue(src.GetValue(i), t.GetElementType(), map), i);
                return dst;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var el = t.GetGenericArguments()[0];
                var dst = (IList)Activator.CreateInstance(t);
                foreach (var x in (IList)v) dst.Add(CopyValue(x, el, map));
                return dst;
            }
            if (IsPlainClass(v.GetType()))
            {
                var copy = New(v.GetType());
                CopyFields(v, copy, map);
                return copy;
            }
            return v;
        }
    }

    internal static class Cloner
    {
        internal static Object Instantiate(Object original, Vector3? position, Quaternion? rotation)
        {
            var go = original as GameObject;
            var comp = original as Component;
            if (go == null && comp == null)
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                Serialization.CopyFields(original, copy, new Dictionary<Object, Object>());
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var sourceRoot = go ?? comp.gameObject;
            var map = new Dictionary<Object, Object>();
            var newRoot = CloneTree(sourceRoot, null, map);
            newRoot.name = sourceRoot.name + "(Clone)";
            var t = newRoot.transform;
            t.localPosition = position ?? sourceRoot.transform.position;
            t.localRotation = rotation ?? sourceRoot.transform.rotation;
            foreach (var pair in map.ToArray())
            {
                if (pair.Key is GameObject || pair.Key is Transform) continue;
                Serialization.CopyFields(pair.Key, pair.Value, map);
            }
            if (newRoot.activeInHierarchy) LifeCycle.Activate(newRoot);
            return go != null ? newRoot : map[comp];
        }

        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
        {
            var saved = Scene.loadingAsset;
            Scene.loadingAsset = false;
            var dst = new GameObject(src.name);
            Scene.loadingAsset = saved;
            dst.SetActiveQuietly(src.activeSelf);
            dst.layer = src.layer;
            dst.tag = src.tag;
            map[src] = dst;
            map[src.transform] = dst.transform;
            var t = dst.transform;
            if (parent != null)
            {
                t.AttachQuietly(parent);
            }
            t.localPosition = src.transform.localPosition;
            t.localRotation = src.transform.localRotation;
            t.localScale = src.transform.localScale;
            foreach (var c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                dst.Attach(copy);
                var b = c as Behaviour;
                if (b != null) ((Behaviour)copy).SetEnabledQuietly(b.enabled);
                map[c] = copy;
            }
            foreach (var child in src.transform.children)
                CloneTree(child.gameObject, t, map);
            return dst;
        }
    }
}

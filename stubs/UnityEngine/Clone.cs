// Stand-in for the Unity engine (not Unity's code): Instantiate, a deep copy of a GameObject hierarchy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        private static readonly object Skip = new object();
        private const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly Assembly Engine = typeof(Object).Assembly;

        internal static Object Clone(Object original, Transform parent, bool underParent, bool setPose, Vector3 pos, Quaternion rot)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            if (!(original is GameObject) && !(original is Component))
            {
                var copy = (Object)Activator.CreateInstance(original.GetType());
                CopyFields(original, copy, map, 0);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var srcRoot = original as GameObject ?? ((Component)original).gameObject;
            GameObject root;
            Host.hold++;
            try
            {
                var pairs = new List<KeyValuePair<Component, Component>>();
                root = CloneTree(srcRoot, map, pairs);
                root.name = srcRoot.name + "(Clone)";
                foreach (var pair in pairs) CopyComponent(pair.Key, pair.Value, map);
                if (underParent && parent != null) root.transform.Attach(parent);
                if (setPose) { root.transform.position = pos; root.transform.rotation = rot; }
            }
            finally { Host.hold--; }
            Host.Awaken(root);
            return map[original];
        }

        private static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            var dst = new GameObject(src.name);
            dst.activeSelfValue = src.activeSelfValue;
            map[src] = dst;
            foreach (var c in src.components)
            {
                if (c.destroyed) continue;
                var copy = c is Transform ? dst.transform : dst.AddComponent(c.GetType());
                map[c] = copy;
                pairs.Add(new KeyValuePair<Component, Component>(c, copy));
            }
            foreach (var child in src.transform.children)
                CloneTree(child.gameObject, map, pairs).transform.Attach(dst.transform);
            return dst;
        }

        private static void CopyComponent(Component src, Component dst, Dictionary<Object, Object> map)
        {
            if (src is Transform st)
            {
                var dt = (Transform)dst;
                dt.localPosition = st.localPosition; dt.localRotation = st.localRotation; dt.localScale = st.localScale;
                return;
            }
            if (src is Behaviour sb) ((Behaviour)dst).enabled = sb.enabled;
            CopyFields(src, dst, map, 0);
        }

        // Fields of the type and its bases down to the engine's base classes.
        private static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
        {
            for (var type = src.GetType(); type != null && !IsEngineBase(type); type = type.BaseType)
            {
                bool engine = type.Assembly == Engine;
                foreach (var f in type.GetFields(Fields))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly || f.IsLiteral) continue;
                    if (!engine && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    var value = f.GetValue(src);
                    var copy = CopyValue(value, map, depth);
                    if (copy == Skip) { if (engine) f.SetValue(dst, value); continue; }
                    f.SetValue(dst, copy);
                }
            }
        }

        private static bool IsEngineBase(Type t)
        {
            return t == typeof(object) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour)
                || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject) || t == typeof(ValueType);
        }

        // A value as Unity's serializer copies it; Skip when Unity would not serialize it.
        private static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            // A null field stays null here. Unity's serializer keeps no null for a field of a
            // custom [Serializable] class and gives the clone a new instance of it instead.
            if (value == null) return null;
            if (value is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
            var t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string || value is decimal) return value;
            if (value is Delegate || depth > 7) return Skip;
            // Unity does not serialize nested containers such as int[][] or List<List<int>>, but
            // here the inner arrays and lists are copied too.
            if (t.IsArray)
            {
                var src = (Array)value;
                if (t.GetArrayRank() != 1) return Skip;
                var arr = Array.CreateInstance(t.GetElementType(), src.Length);
                for (int i = 0; i < src.Length; i++) arr.SetValue(Unskip(CopyValue(src.GetValue(i), map, depth + 1)), i);
                return arr;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (var item in (IList)value) list.Add(Unskip(CopyValue(item, map, depth + 1)));
                return list;
            }
            if (t.IsValueType && t.Assembly == Engine) return value;
            if (!t.IsDefined(typeof(SerializableAttribute), false) || t.Assembly == Engine) return Skip;
            var copy = t.IsValueType ? Activator.CreateInstance(t)
                : t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                    ? Activator.CreateInstance(t, true)
                    : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
            CopyFields(value, copy, map, depth + 1);
            return copy;
        }

        private static object Unskip(object v) { return v == Skip ? null : v; }
    }
}

// Stand-in for UnityEngine.Object.Instantiate (Unity engine): deep copy of a hierarchy, serialized fields copied, references into the copied hierarchy remapped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool worldPositionStays)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            var srcGo = original is GameObject g ? g : ((Component)original)._go;
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var root = Build(srcGo, map);
            root.name = srcGo.name + "(Clone)";
            foreach (var kv in map)
                if (kv.Key is Component c) CopyFields(c, (Component)kv.Value, map);
            root._transform.SetParent(parent, worldPositionStays); // also runs Awake/OnEnable where active
            return map[original];
        }

        static GameObject Build(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name, src._transform.GetType()) { isStatic = src.isStatic, tag = src.tag, _lenient = src._lenient };
            if (!src.activeSelf) go.SetActive(false);
            map[src] = go; map[src._transform] = go._transform;
            var t = go._transform; var st = src._transform;
            t.localPosition = st.localPosition; t.localRotation = st.localRotation; t.localScale = st.localScale;
            foreach (var c in src._components)
                if (!(c is Transform) && !c._destroyed)
                {
                    var n = go.Attach(c.GetType());
                    if (c is Behaviour b) ((Behaviour)n)._enabled = b._enabled;
                    map[c] = n;
                }
            foreach (var ch in st._children)
            {
                var cgo = Build(ch._go, map);
                cgo._transform._parent = t; t._children.Add(cgo._transform);
            }
            return go;
        }

        static readonly HashSet<Type> s_engineBases = new HashSet<Type> { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform) };

        // Engine stand-in types copy all their fields; the game's types copy what Unity serializes: public or [SerializeField], not [NonSerialized].
        static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth = 0)
        {
            for (var t = src.GetType(); t != null && !s_engineBases.Contains(t) && t != typeof(object); t = t.BaseType)
            {
                bool engine = t.Assembly == typeof(Object).Assembly;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute))) continue;
                    if (!engine && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    if (TryCopy(f.GetValue(src), f.FieldType, map, depth, out var v)) f.SetValue(dst, v);
                }
            }
        }

        static bool Serializable(Type t)
        {
            // Every value type counts as copyable in this stub and is copied whole, private fields
            // included, whereas Unity serializes a custom struct only when it is marked
            // [Serializable], and then only its serializable fields.
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            // Nested collections such as List<List<int>> or int[][] pass this check and are copied
            // here, whereas Unity does not serialize a list or array whose elements are themselves
            // lists or arrays, so its clone does not carry them over.
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            return t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && t.Assembly != typeof(object).Assembly
                && !typeof(Delegate).IsAssignableFrom(t) && !typeof(Events.UnityEventBase).IsAssignableFrom(t);
        }

        static bool TryCopy(object v, Type ft, Dictionary<Object, Object> map, int depth, out object r)
        {
            r = v;
            if (!Serializable(ft) || depth > 7) return false;
            switch (v)
            {
                case null: return true;
                case Object o: r = map.TryGetValue(o, out var m) ? m : o; return true;
                case string _: return true;
                case Array a:
                    var na = Array.CreateInstance(ft.GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) if (TryCopy(a.GetValue(i), ft.GetElementType(), map, depth + 1, out var e)) na.SetValue(e, i);
                    r = na; return true;
                case IList l when ft.IsGenericType:
                    var et = ft.GetGenericArguments()[0];
                    var nl = (IList)Activator.CreateInstance(ft);
                    foreach (var x in l) nl.Add(TryCopy(x, et, map, depth + 1, out var e2) ? e2 : null);
                    r = nl; return true;
            }
            if (ft.IsValueType) return true;
            var vt = v.GetType();
            var n = vt.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null ? Activator.CreateInstance(vt, true) : RuntimeHelpers.GetUninitializedObject(vt);
            CopyFields(v, n, map, depth + 1);
            r = n; return true;
        }
    }
}

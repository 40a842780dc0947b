// Stand-in for UnityEngine.GameObject (Unity engine): components, activity, Find; placeholders (blank engine assets) fill in what is asked of them.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal Transform _transform;
        bool _activeSelf = true;
        internal bool _asset;    // root of a loaded prefab placeholder: never active in the scene
        internal bool _lenient;  // placeholder: Find and GetComponent make what is asked
        public bool isStatic;
        public string tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, typeof(Transform)) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            var tt = Array.Find(components, t => typeof(Transform).IsAssignableFrom(t)) ?? typeof(Transform);
            _transform = (Transform)Attach(tt);
            PlayerLoop.s_objects.Add(this);
            foreach (var t in components) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        public GameObject gameObject => this;
        public Transform transform => _transform;
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy
        {
            get
            {
                for (var t = _transform; t != null; t = t._parent)
                    if (!t._go._activeSelf || t._go._asset) return false;
                return !_destroyed;
            }
        }

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            _activeSelf = value;
            PlayerLoop.SyncTree(this);
        }

        internal Component Attach(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c._go = this;
            _components.Add(c);
            if (c is MonoBehaviour mb) PlayerLoop.s_behaviours.Add(mb);
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type)) return _transform.GetType() == type ? _transform : Transform.Replace(this, type);
            var c = Attach(type);
            if (c is UI.Graphic && !(_transform is RectTransform)) Transform.Replace(this, typeof(RectTransform)); // UI graphics require a RectTransform
            if (_lenient && c is MonoBehaviour) FillInspectorFields(c);
            (c as MonoBehaviour)?.Sync();
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in _components) if (c is T t) return t;
            // On a placeholder, a missing concrete component is created and returned here, where
            // Unity would give null.
            return _lenient ? (T)(object)MakeFor(typeof(T)) : default;
        }
        public Component GetComponent(Type type)
        {
            foreach (var c in _components) if (type.IsInstanceOfType(c)) return c;
            return _lenient ? MakeFor(type) : null;
        }
        // Placeholder: what a scene or prefab would have set in the inspector, before Awake: references to objects
        // and engine components are blank children named after the field, arrays and lists are empty, strings empty.
        // References to the game's own components are left to the host, which knows which object the scene meant.
        static int s_fillDepth;
        void FillInspectorFields(Component c)
        {
            if (s_fillDepth > 2) return;
            s_fillDepth++;
            try
            {
                for (var t = c.GetType(); t != null && t.Assembly != typeof(GameObject).Assembly; t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute)) || (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) || f.GetValue(c) != null) continue;
                        var ft = f.FieldType;
                        if (ft == typeof(string)) f.SetValue(c, "");
                        else if (ft.IsArray) f.SetValue(c, Array.CreateInstance(ft.GetElementType(), 0));
                        else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(c, Activator.CreateInstance(ft));
                        else if (ft == typeof(GameObject) || typeof(Component).IsAssignableFrom(ft) && !ft.IsAbstract && ft.Assembly == typeof(GameObject).Assembly)
                        {
                            var child = _transform.Find(f.Name).gameObject;
                            f.SetValue(c, ft == typeof(GameObject) ? child : child.GetComponent(ft));
                        }
                    }
            }
            finally { s_fillDepth--; }
        }

        // Placeholder: a concrete component type asked for is added on first use (its Awake runs).
        Component MakeFor(Type type)
        {
            if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract) return null;
            var c = AddComponent(type);
            (c as MonoBehaviour)?.Awaken();
            return c;
        }

        public T[] GetComponents<T>()
        {
            var r = new List<T>();
            foreach (var c in _components) if (c is T t) r.Add(t);
            return r.ToArray();
        }
        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var a = GetComponentsInChildren<T>(includeInactive);
            return a.Length > 0 ? a[0] : default;
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var r = new List<T>();
            Collect(_transform, includeInactive, r);
            return r.ToArray();
        }
        static void Collect<T>(Transform t, bool inactive, List<T> r)
        {
            if (!inactive && !t._go.activeInHierarchy) return;
            foreach (var c in t._go._components) if (c is T x) r.Add(x);
            foreach (var ch in t._children) Collect(ch, inactive, r);
        }
        /// <summary>
        /// Inactive objects are searched too; Unity's GetComponentInParent skips components on
        /// inactive objects unless includeInactive is set.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (var t = _transform; t != null; t = t._parent)
                foreach (var c in t._go._components) if (c is T x) return x;
            return default;
        }

        // Finds an active GameObject by name, or by path "a/b/c" (a leading '/' means from a root).
        public static GameObject Find(string name)
        {
            bool rooted = name.StartsWith("/");
            var parts = name.TrimStart('/').Split(new[] { '/' }, 2);
            for (int i = 0; i < PlayerLoop.s_objects.Count; i++)
            {
                var go = PlayerLoop.s_objects[i];
                if (go.name != parts[0] || go._destroyed || !go.activeInHierarchy || (rooted && go._transform._parent != null)) continue;
                if (parts.Length == 1) return go;
                var t = go._transform.Find(parts[1]);
                if (t != null && t._go.activeInHierarchy) return t._go;
            }
            return null;
        }
    }
}

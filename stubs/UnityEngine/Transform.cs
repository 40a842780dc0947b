// Stand-in for UnityEngine.Transform and RectTransform (Unity engine): the hierarchy and simple positions (world = parent world + parent scale * local; rotation is not applied to positions).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform _parent;
        internal readonly List<Transform> _children = new List<Transform>();
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent { get => _parent; set => SetParent(value); }
        public int childCount => _children.Count;
        public Transform GetChild(int index) => _children[index];
        public IEnumerator GetEnumerator() => _children.ToArray().GetEnumerator();

        public Vector3 lossyScale => _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale);
        public Vector3 position
        {
            get => _parent == null ? localPosition : _parent.position + Vector3.Scale(_parent.lossyScale, localPosition);
            set => localPosition = _parent == null ? value : Div(value - _parent.position, _parent.lossyScale);
        }
        public Quaternion rotation
        {
            get => _parent == null ? localRotation : _parent.rotation * localRotation;
            set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }
        public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }

        static Vector3 Div(Vector3 a, Vector3 s) => new Vector3(s.x == 0 ? 0 : a.x / s.x, s.y == 0 ? 0 : a.y / s.y, s.z == 0 ? 0 : a.z / s.z);

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 pos = position, scale = lossyScale; var rot = rotation;
            _parent?._children.Remove(this);
            _parent = p;
            p?._children.Add(this);
            if (worldPositionStays) { position = pos; rotation = rot; localScale = p == null ? scale : Div(scale, p.lossyScale); }
            PlayerLoop.SyncTree(_go);
        }

        /// <summary>
        /// A root transform is left where it is; in Unity, SetSiblingIndex also reorders root
        /// objects in the scene.
        /// </summary>
        public void SetSiblingIndex(int i) { if (_parent == null) return; _parent._children.Remove(this); _parent._children.Insert(Math.Clamp(i, 0, _parent._children.Count), this); }
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        // Path "a/b/c" below this transform (inactive children too). On a placeholder a missing child is made blank.
        public Transform Find(string path)
        {
            var t = this;
            foreach (var part in path.Split('/'))
            {
                var next = t._children.Find(c => c._go.name == part);
                if (next == null)
                {
                    if (!t._go._lenient) return null;
                    var go = new GameObject(part) { _lenient = true };
                    go._transform.SetParent(t, false);
                    next = go._transform;
                }
                t = next;
            }
            return t;
        }
        public Transform FindChild(string path) => Find(path);

        // AddComponent<RectTransform> on a GameObject with a plain Transform swaps it, keeping place and values.
        internal static Transform Replace(GameObject go, Type type)
        {
            var old = go._transform;
            var t = (Transform)Activator.CreateInstance(type, true);
            t._go = go; t._parent = old._parent; t.localPosition = old.localPosition; t.localRotation = old.localRotation; t.localScale = old.localScale;
            if (old._parent != null) old._parent._children[old._parent._children.IndexOf(old)] = t;
            foreach (var c in old._children) { c._parent = t; t._children.Add(c); }
            old._children.Clear(); old._parent = null; old._destroyed = true;
            go._components[go._components.IndexOf(old)] = t;
            go._transform = t;
            return t;
        }
    }

    public class RectTransform : Transform
    {
        /// <summary>
        /// anchoredPosition is just localPosition here; Unity measures it from the anchors, so the
        /// two differ unless the anchor point meets the parent's pivot.
        /// </summary>
        public Vector2 anchoredPosition { get => localPosition; set => localPosition = new Vector3(value.x, value.y, localPosition.z); }
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
    }
}

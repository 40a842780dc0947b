// Stand-in for UnityEngine's drawing types (Unity engine): Camera (orthographic screen<->world), Renderer, SpriteRenderer, Sprite, Material, Canvas, CanvasGroup, Animation, AnimationCurve, GUI. They hold values; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // A sprite's box in world units (blank sprites: zero size).
    public class Sprite : Object { public Bounds bounds; }

    public struct Bounds
    {
        public Vector3 center;
        public Vector3 size;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }
        public Vector3 extents => size * 0.5f;
    }

    public class Material : Object
    {
        readonly HashSet<string> _keywords = new HashSet<string>();
        public Color color = Color.white;
        public Vector2 mainTextureOffset;
        public Vector2 mainTextureScale = Vector2.one;
        public void EnableKeyword(string keyword) => _keywords.Add(keyword);
        internal void CopyFrom(Material m) { color = m.color; mainTextureOffset = m.mainTextureOffset; mainTextureScale = m.mainTextureScale; _keywords.UnionWith(m._keywords); }
    }

    public class Renderer : Component
    {
        Material _material;
        [NonSerialized] bool _own;
        public bool enabled = true;
        public int sortingOrder;
        public string sortingLayerName = "Default";
        public Material sharedMaterial { get => _material; set => _material = value; }
        // Reading material gives this renderer its own copy (made once), as in Unity.
        public Material material
        {
            get
            {
                if (!_own) { var m = _material; _material = new Material { name = (m?.name ?? "Default") + " (Instance)" }; if (m != null) _material.CopyFrom(m); _own = true; }
                return _material;
            }
            set { _material = value; _own = false; }
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool flipX, flipY;
    }

    public class MeshRenderer : Renderer { }

    public class Camera : Behaviour
    {
        internal static Camera s_main;
        public bool orthographic = true;
        public float orthographicSize = 5f;
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
        public float aspect => (float)Screen.width / Screen.height;

        /// <summary>The camera of the GameObject tagged "MainCamera"; made on first use ("Main Camera" at z -10).</summary>
        public static Camera main
        {
            get
            {
                if (s_main) return s_main;
                foreach (var go in PlayerLoop.s_objects)
                    if (go.tag == "MainCamera" && go.activeInHierarchy && go.GetComponent<Camera>() is Camera c) return s_main = c;
                // With no camera tagged MainCamera, this makes one; Unity's Camera.main gives null
                // then.
                var cam = new GameObject("Main Camera") { tag = "MainCamera" };
                cam.transform.position = new Vector3(0, 0, -10);
                return s_main = cam.AddComponent<Camera>();
            }
        }

        float UnitsPerPixel => 2f * orthographicSize / Screen.height;
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            var c = transform.position;
            // Neither camera rotation nor the orthographic flag is used, so the mapping is always
            // the unrotated orthographic one; Unity projects through the camera's rotation and
            // uses perspective when orthographic is false.
            return new Vector3(c.x + (p.x - Screen.width / 2f) * UnitsPerPixel, c.y + (p.y - Screen.height / 2f) * UnitsPerPixel, c.z + p.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var c = transform.position;
            return new Vector3((p.x - c.x) / UnitsPerPixel + Screen.width / 2f, (p.y - c.y) / UnitsPerPixel + Screen.height / 2f, p.z - c.z);
        }
    }

    public class Canvas : Behaviour { public int sortingOrder; }

    public class CanvasGroup : Component
    {
        public float alpha = 1f;
    }

    public class Animation : Behaviour
    {
        public bool isPlaying { get; private set; }
        /// <summary>
        /// Always reports true and plays nothing; Unity returns false when there is no default
        /// clip.
        /// </summary>
        public bool Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    public struct Keyframe
    {
        public float time, value;
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    // Evaluate is linear between keys (Unity's tangents are not kept).
    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys;
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
        public float Evaluate(float time)
        {
            if (keys == null || keys.Length == 0) return 0;
            if (time <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
                if (time <= keys[i].time)
                {
                    var a = keys[i - 1]; var b = keys[i];
                    return b.time == a.time ? b.value : a.value + (b.value - a.value) * (time - a.time) / (b.time - a.time);
                }
            return keys[keys.Length - 1].value;
        }
    }

    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public class GUIStyle
    {
        public int fontSize;
        public FontStyle fontStyle;
        public GUIStyle() { }
        public GUIStyle(GUIStyle other) { if (other != null) { fontSize = other.fontSize; fontStyle = other.fontStyle; } }
    }

    public class GUISkin : Object { public GUIStyle label = new GUIStyle(); }

    public static class GUI
    {
        public static GUISkin skin { get; } = new GUISkin();
        public static void Label(Rect position, string text) { }
        public static void Label(Rect position, string text, GUIStyle style) { }
    }
}

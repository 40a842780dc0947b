// Stand-in for UnityEngine.Input, KeyCode, Touch and TouchPhase (Unity engine): per-frame input from what the host queued through PlayerLoop.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Mouse0 = 323, Mouse1, Mouse2
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
        public int tapCount { get; set; }
    }

    public static class Input
    {
        internal struct Event { public char kind; public KeyCode key; public int id; public TouchPhase phase; public Vector2 pos; public float scroll; }
        static readonly List<Event> s_queue = new List<Event>();
        static readonly HashSet<KeyCode> s_keys = new HashSet<KeyCode>();
        static readonly SortedDictionary<int, Touch> s_touches = new SortedDictionary<int, Touch>();
        static Touch[] s_frameTouches = new Touch[0];
        static bool s_mouseHeld, s_mouseDown, s_mouseUp;
        static float s_scroll;

        public static bool multiTouchEnabled { get; set; } = true;
        public static Vector3 mousePosition { get; private set; }
        public static int touchCount => s_frameTouches.Length;
        public static Touch GetTouch(int index) => s_frameTouches[index];
        public static bool GetKeyDown(KeyCode key) => s_keys.Contains(key);
        /// <summary>
        /// GetKey reads the same one-frame set as GetKeyDown in this stub, and NextFrame clears
        /// that set every frame, so a key is true only in the frame its event was applied; in Unity
        /// GetKey stays true for as long as the key is held.
        /// </summary>
        public static bool GetKey(KeyCode key) => s_keys.Contains(key);
        public static bool anyKeyDown => s_keys.Count > 0 || s_mouseDown;
        /// <summary>
        /// Only button 0 is ever reported here; Unity also reports the right and middle buttons, 1
        /// and 2.
        /// </summary>
        public static bool GetMouseButton(int button) => button == 0 && s_mouseHeld;
        public static bool GetMouseButtonDown(int button) => button == 0 && s_mouseDown;
        public static bool GetMouseButtonUp(int button) => button == 0 && s_mouseUp;
        public static float GetAxis(string axisName) => axisName == "Mouse ScrollWheel" ? s_scroll : 0f;

        internal static void Queue(Event e) => s_queue.Add(e);

        // Ended touches leave, held ones become Stationary, then queued events apply; one for a finger/button/key already used this frame waits for the next.
        internal static void NextFrame()
        {
            s_keys.Clear(); s_mouseDown = s_mouseUp = false; s_scroll = 0;
            foreach (var id in new List<int>(s_touches.Keys))
            {
                var t = s_touches[id];
                if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled) s_touches.Remove(id);
                else { t.phase = TouchPhase.Stationary; t.deltaPosition = Vector2.zero; s_touches[id] = t; }
            }
            var used = new HashSet<int>();
            var later = new List<Event>();
            foreach (var e in s_queue)
            {
                int slot = e.kind == 't' ? e.id : e.kind == 'm' ? -1 : e.kind == 's' ? -2 : -3 - (int)e.key;
                if (!used.Add(slot)) { later.Add(e); continue; }
                if (e.kind == 'k') s_keys.Add(e.key);
                else if (e.kind == 's') s_scroll = e.scroll;
                else if (e.kind == 'm')
                {
                    mousePosition = e.pos;
                    if (e.phase == TouchPhase.Began) { s_mouseDown = s_mouseHeld = true; }
                    else if (e.phase == TouchPhase.Ended) { s_mouseUp = true; s_mouseHeld = false; }
                }
                else
                {
                    var old = s_touches.TryGetValue(e.id, out var o) ? o.position : e.pos;
                    // tapCount is always 1 in this stub, whereas Unity counts quick successive
                    // taps.
                    s_touches[e.id] = new Touch { fingerId = e.id, position = e.pos, deltaPosition = e.pos - old, phase = e.phase, tapCount = 1 };
                }
            }
            s_queue.Clear(); s_queue.AddRange(later);
            s_frameTouches = new List<Touch>(s_touches.Values).ToArray();
        }

        internal static void Reset()
        {
            s_queue.Clear(); s_keys.Clear(); s_touches.Clear(); s_frameTouches = new Touch[0];
            s_mouseHeld = s_mouseDown = s_mouseUp = false; s_scroll = 0; mousePosition = Vector3.zero;
        }
    }
}

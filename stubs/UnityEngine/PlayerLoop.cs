// Stand-in for the Unity engine's player loop (not a Unity type): the host and tests drive frames, input, quit and a clean world with it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        internal static readonly List<GameObject> s_objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        internal static readonly List<Invocation> s_invokes = new List<Invocation>();
        static readonly List<(Object obj, float at)> s_destroys = new List<(Object, float)>();

        internal sealed class Invocation { public MonoBehaviour owner; public string method; public float next, rate; public bool cancelled; }

        /// <summary>True once Application.Quit (or Quit) has run.</summary>
        public static bool QuitRequested { get; private set; }
        static bool s_paused;

        /// <summary>When set (the host), a frame waits until its time has come on the wall clock, as a device's frames do,
        /// so what runs outside the loop (the network) keeps pace with the game's time (and a pause's, PauseFor).</summary>
        public static bool RealTime;
        static readonly System.Diagnostics.Stopwatch s_clock = new System.Diagnostics.Stopwatch();

        /// <summary>One frame: time step, this frame's input, Start, Update, coroutines, invokes, LateUpdate, then due destroys.
        /// A paused application runs none: only the real time passes.</summary>
        public static void RunFrame()
        {
            if (s_paused) { Time.Advance(true); return; }
            if (RealTime)
            {
                if (!s_clock.IsRunning) s_clock.Start();
                double wait = (Time.realtimeSinceStartup + Time.captureDeltaTime) * 1000 - s_clock.Elapsed.TotalMilliseconds;
                if (wait > 0) System.Threading.Thread.Sleep((int)wait);
            }
            Time.Advance(false);
            Input.NextFrame();
            foreach (var b in s_behaviours.ToArray())
                if (!b._started && b.isActiveAndEnabled && b._awake) b.RunStart();
            foreach (var b in s_behaviours.ToArray())
                if (b._started && b.isActiveAndEnabled) b.Send("Update");
            foreach (var c in s_coroutines.ToArray())
                if (c.Ready && !c._owner._destroyed) c.Step();
            s_coroutines.RemoveAll(c => c._done || c._owner._destroyed);
            foreach (var i in s_invokes.ToArray())
            {
                if (i.cancelled || i.owner._destroyed || Time.time < i.next) continue;
                if (i.rate > 0) { i.next += i.rate; if (i.next < Time.time) i.next = Time.time; } else i.cancelled = true;
                var m = MonoBehaviour.Method(i.owner.GetType(), i.method);
                if (m == null) Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.method + " couldn't be called.");
                else i.owner.Send(i.method);
            }
            s_invokes.RemoveAll(i => i.cancelled || i.owner._destroyed);
            foreach (var b in s_behaviours.ToArray())
                if (b._started && b.isActiveAndEnabled) b.Send("LateUpdate");
            foreach (var d in s_destroys.ToArray())
                if (d.at <= Time.time) { s_destroys.Remove(d); DestroyNow(d.obj); }
            s_behaviours.RemoveAll(b => b._destroyed);
        }
        public static void RunFrames(int n) { for (int i = 0; i < n; i++) RunFrame(); }

        /// <summary>A blank scene object, as a scene that is not written would hold: transform.Find and GetComponent&lt;T&gt; on it (and below it) make what is asked on first use.</summary>
        public static GameObject Placeholder(string name) => new GameObject(name) { _lenient = true };

        /// <summary>The scene's live root GameObjects (loaded prefab placeholders are not in the scene).</summary>
        public static GameObject[] Roots() => s_objects.FindAll(g => g._transform._parent == null && !g._asset).ToArray();

        /// <summary>What Unity does on quit: OnApplicationQuit on every live script, then everything is destroyed.</summary>
        public static void Quit()
        {
            if (QuitRequested) return;
            QuitRequested = true;
            foreach (var b in s_behaviours.ToArray()) if (b._awake && !b._destroyed) b.Send("OnApplicationQuit");
            DestroyAll();
        }

        /// <summary>OnApplicationPause(paused) on every live script.</summary>
        public static void Pause(bool paused) { s_paused = paused; foreach (var b in s_behaviours.ToArray()) if (b.isActiveAndEnabled && b._awake) b.Send("OnApplicationPause", paused); }

        /// <summary>The app in the background for that many seconds, as a phone's when the player switches away: OnApplicationPause(true),
        /// the real time passes with no frame (with RealTime, on the wall clock too), then OnApplicationPause(false).</summary>
        public static void PauseFor(float seconds)
        {
            Pause(true);
            if (RealTime)
            {
                if (!s_clock.IsRunning) s_clock.Start();
                System.Threading.Thread.Sleep(TimeSpan.FromSeconds(seconds));
            }
            Time.Pass(seconds);
            Pause(false);
        }

        /// <summary>A clean world for the next test: every object destroyed, time, input and loaded placeholders reset.</summary>
        public static void Reset()
        {
            DestroyAll();
            foreach (var go in s_objects) if (!go._asset) { go._destroyed = true; go._components.ForEach(c => c._destroyed = true); } // made by OnDestroy meanwhile
            s_objects.Clear(); s_behaviours.Clear(); s_coroutines.Clear(); s_invokes.Clear(); s_destroys.Clear();
            QuitRequested = s_paused = false;
            Time.Reset(); Input.Reset(); Resources.Reset(); Camera.s_main = null; s_clock.Reset();
        }

        static void DestroyAll()
        {
            foreach (var go in s_objects.ToArray()) if (go._transform._parent == null && !go._asset) DestroyNow(go); // assets outlive scenes
            s_destroys.Clear();
        }

        // Input for the frames to come; each frame takes what was queued for it (a second event for the same finger/button waits a frame).
        public static void PressKey(KeyCode key) => Input.Queue(new Input.Event { kind = 'k', key = key });
        public static void TouchDown(int finger, float x, float y) => Input.Queue(new Input.Event { kind = 't', id = finger, phase = TouchPhase.Began, pos = new Vector2(x, y) });
        public static void TouchMove(int finger, float x, float y) => Input.Queue(new Input.Event { kind = 't', id = finger, phase = TouchPhase.Moved, pos = new Vector2(x, y) });
        public static void TouchUp(int finger, float x, float y) => Input.Queue(new Input.Event { kind = 't', id = finger, phase = TouchPhase.Ended, pos = new Vector2(x, y) });
        public static void MouseDown(float x, float y) => Input.Queue(new Input.Event { kind = 'm', phase = TouchPhase.Began, pos = new Vector2(x, y) });
        public static void MouseMove(float x, float y) => Input.Queue(new Input.Event { kind = 'm', phase = TouchPhase.Moved, pos = new Vector2(x, y) });
        public static void MouseUp(float x, float y) => Input.Queue(new Input.Event { kind = 'm', phase = TouchPhase.Ended, pos = new Vector2(x, y) });
        public static void Scroll(float delta) => Input.Queue(new Input.Event { kind = 's', scroll = delta });

        internal static void QueueDestroy(Object obj, float t)
        {
            if ((object)obj != null && !obj._destroyed) s_destroys.Add((obj, Time.time + t));
        }

        internal static void DestroyNow(Object obj)
        {
            if ((object)obj == null || obj._destroyed) return;
            if (obj is GameObject go)
            {
                foreach (var ch in go._transform._children.ToArray()) DestroyNow(ch._go);
                foreach (var c in go._components.ToArray()) DestroyComponent(c);
                go._destroyed = true;
                go._transform._parent?._children.Remove(go._transform);
                s_objects.Remove(go);
            }
            else if (obj is Transform t) DestroyNow(t._go);
            else if (obj is Component c) { DestroyComponent(c); c._go?._components.Remove(c); }
            else obj._destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                if (mb._live) { mb._live = false; mb.Send("OnDisable"); }
                foreach (var co in s_coroutines) if (co._owner == mb) co._done = true;
                if (mb._awake) mb.Send("OnDestroy");
            }
            c._destroyed = true;
        }

        // After an activity change below go: Awake/OnEnable/OnDisable as needed; coroutines stop on deactivated objects.
        internal static void SyncTree(GameObject go)
        {
            if (go == null) return;
            foreach (var c in go._components.ToArray())
                if (c is MonoBehaviour mb) { mb.Sync(); if (!go.activeInHierarchy) mb.StopAllCoroutines(); }
            foreach (var ch in go._transform._children.ToArray()) SyncTree(ch._go);
        }
    }
}

// Stand-in for UnityEngine.MonoBehaviour, Coroutine, YieldInstruction, WaitForSeconds (Unity engine): lifecycle messages found by name, coroutines, Invoke.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float _seconds;
        public WaitForSeconds(float seconds) { _seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour _owner;
        internal IEnumerator _root;
        internal readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        internal bool _done;
        internal float _waitUntil;
        internal Coroutine _waitFor;
        internal int _lastStepFrame = -1;

        // Runs until the next yield that waits.
        internal void Step()
        {
            _lastStepFrame = Time.frameCount; _waitFor = null; _waitUntil = 0;
            while (!_done)
            {
                if (_stack.Count == 0) { _done = true; return; }
                var e = _stack.Peek();
                bool moved;
                try { moved = e.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); _done = true; return; }
                if (!moved) { _stack.Pop(); continue; }
                switch (e.Current)
                {
                    case WaitForSeconds w: _waitUntil = Time.time + w._seconds; return;
                    case Coroutine c: _waitFor = c; return;
                    case IEnumerator inner: _stack.Push(inner); continue;
                    // Any other yielded value, null included, just resumes at the coroutine's next
                    // ready step, so a yield instruction that Unity waits on in its own way is
                    // treated as a one-frame wait here.
                    default: return;
                }
            }
        }
        internal bool Ready => !_done && _lastStepFrame != Time.frameCount && (_waitFor == null || _waitFor._done) && Time.time >= _waitUntil;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool _awake, _started, _live;

        // Lifecycle messages by name on the script's type (any visibility, base classes too), cached per type.
        static readonly Dictionary<(Type, string), MethodInfo> s_methods = new Dictionary<(Type, string), MethodInfo>();
        internal static MethodInfo Method(Type type, string name)
        {
            lock (s_methods)
            {
                if (s_methods.TryGetValue((type, name), out var m)) return m;
                for (var t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    foreach (var mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (mi.Name == name && mi.GetParameters().Length == (name == "OnApplicationPause" ? 1 : 0) && !mi.IsGenericMethodDefinition) { m = mi; break; }
                return s_methods[(type, name)] = m;
            }
        }
        internal object Send(string name, params object[] args)
        {
            var m = Method(GetType(), name);
            if (m == null) return null;
            try { return m.Invoke(this, args.Length == 0 ? null : args); }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); return null; }
        }

        internal void Awaken()
        {
            if (_awake || _destroyed) return;
            _awake = true;
            Send("Awake");
        }
        // Brings Awake/OnEnable/OnDisable in line with the object's activity and enabled flag.
        internal void Sync()
        {
            if (_destroyed || _go == null) return;
            if (_go.activeInHierarchy) Awaken();
            if (_destroyed) return;
            bool live = _go.activeInHierarchy && enabled && _awake; // an Awake that deactivates its object: no OnEnable
            if (live == _live) return;
            _live = live;
            Send(live ? "OnEnable" : "OnDisable");
        }
        internal void RunStart()
        {
            _started = true;
            if (Send("Start") is IEnumerator e) StartCoroutine(e);
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) return null;
            if (_go == null || !_go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { _owner = this, _root = routine };
            c._stack.Push(routine);
            PlayerLoop.s_coroutines.Add(c);
            c.Step();
            return c;
        }
        public Coroutine StartCoroutine(string methodName) => StartCoroutine(Method(GetType(), methodName)?.Invoke(this, null) as IEnumerator);
        public void StopCoroutine(IEnumerator routine) { foreach (var c in PlayerLoop.s_coroutines) if (c._owner == this && c._root == routine) c._done = true; }
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine._done = true; }
        public void StopAllCoroutines() { foreach (var c in PlayerLoop.s_coroutines) if (c._owner == this) c._done = true; }

        public void Invoke(string methodName, float time) => PlayerLoop.s_invokes.Add(new PlayerLoop.Invocation { owner = this, method = methodName, next = Time.time + time, rate = -1 });
        public void InvokeRepeating(string methodName, float time, float repeatRate) => PlayerLoop.s_invokes.Add(new PlayerLoop.Invocation { owner = this, method = methodName, next = Time.time + time, rate = repeatRate });
        public void CancelInvoke() { foreach (var i in PlayerLoop.s_invokes) if (i.owner == this) i.cancelled = true; }
        public void CancelInvoke(string methodName) { foreach (var i in PlayerLoop.s_invokes) if (i.owner == this && i.method == methodName) i.cancelled = true; }
        public bool IsInvoking(string methodName) => PlayerLoop.s_invokes.Exists(i => i.owner == this && i.method == methodName && !i.cancelled);
        public bool IsInvoking() => PlayerLoop.s_invokes.Exists(i => i.owner == this && !i.cancelled);
    }
}

// Stand-in for Cocos2D's CCActionManager (cocos2d's action scheduler, ported to Unity) and CCBezierConfig: runs actions on their targets once a frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Cocos2D
{
    /// <summary>A MonoBehaviour on its own GameObject, made on first use: each Update steps every running action by Time.deltaTime.</summary>
    public class CCActionManager : MonoBehaviour
    {
        class Entry { public CCAction action; public object target; public bool paused, removed; }

        static CCActionManager instance;
        readonly List<Entry> entries = new List<Entry>();

        /// <summary>Called by whoever resets the running animations (none in this stand-in).</summary>
        public Action onReset;

        public static CCActionManager Instance
        {
            get
            {
                if (instance == null)
                {
                    var go = new GameObject("CCActionManager");
                    DontDestroyOnLoad(go);
                    instance = go.AddComponent<CCActionManager>();
                }
                return instance;
            }
        }

        void Awake() { if (instance == null) instance = this; }

        public void AddAction(CCAction action, object target, bool paused = false)
        {
            entries.Add(new Entry { action = action, target = target, paused = paused });
            action.StartWithTarget(target);
        }

        public void RemoveAllActionsFromTarget(object target)
        {
            foreach (Entry e in entries) if (ReferenceEquals(e.target, target)) e.removed = true;
            entries.RemoveAll(e => e.removed);
        }

        public int NumberOfRunningActionsInTarget(object target)
        {
            int n = 0;
            foreach (Entry e in entries) if (!e.removed && ReferenceEquals(e.target, target)) n++;
            return n;
        }

        void Update()
        {
            float dt = Time.deltaTime;
            foreach (Entry e in entries.ToArray())
            {
                if (e.removed || e.paused) continue;
                // A destroyed Unity target drops its actions, as the node would have.
                if (e.target is UnityEngine.Object o && o == null) { e.removed = true; continue; }
                e.action.Step(dt);
                if (!e.removed && e.action.IsDone) { e.removed = true; e.action.Stop(); }
            }
            entries.RemoveAll(e => e.removed);
        }
    }

    /// <summary>A cubic Bezier arc from a start point: two control points and an end, relative to the start.</summary>
    public class CCBezierConfig
    {
        public Vector2 controlPoint_1, controlPoint_2, endPosition;
        /// <summary>Length of the arc (same units as the points).</summary>
        public float nPointsLen;
        /// <summary>Direction of the arc at its start, in degrees counterclockwise from +x.</summary>
        public float startAngleD;

        public CCBezierConfig(Vector2 controlPoint1, Vector2 controlPoint2, Vector2 end)
        {
            controlPoint_1 = controlPoint1; controlPoint_2 = controlPoint2; endPosition = end;
            Vector2 prev = At(0f);
            for (int i = 1; i <= 32; i++) { Vector2 p = At(i / 32f); nPointsLen += (p - prev).magnitude; prev = p; }
            Vector2 dir = controlPoint_1 != Vector2.zero ? controlPoint_1 : (controlPoint_2 != Vector2.zero ? controlPoint_2 : endPosition);
            startAngleD = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
        }

        Vector2 At(float t)
        {
            float u = 1f - t;
            return controlPoint_1 * (3f * u * u * t) + controlPoint_2 * (3f * u * t * t) + endPosition * (t * t * t);
        }

        /// <summary>The point at progress t in [0, 1] of the arc started at (x, y).</summary>
        public Vector2 lerp(float t, float x, float y) { Vector2 p = At(t); return new Vector2(x + p.x, y + p.y); }
    }
}

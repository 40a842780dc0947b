// Stand-in for the Cocos2D actions (cocos2d's CCAction family, ported onto Unity objects): timed changes of a target's position, scale, rotation, colour and alpha.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Cocos2D
{
    public class CCAction
    {
        protected object Target;
        public virtual void StartWithTarget(object target) { Target = target; }
        /// <summary>
        /// An empty body in this stub, so the target is kept; cocos2d's stop clears the action's
        /// target.
        /// </summary>
        public virtual void Stop() { }
        public virtual bool IsDone { get { return true; } }
        /// <summary>Advances the action by dt seconds (called once a frame by CCActionManager).</summary>
        public virtual void Step(float dt) { }
        /// <summary>Applies the action at progress t in [0, 1].</summary>
        public virtual void Update(float t) { }
        public virtual CCAction Copy() { var c = (CCAction)MemberwiseClone(); c.Target = null; return c; }

        // The pieces of Unity objects the actions change.
        protected Transform TargetTransform
        {
            get { return Target as Transform ?? (Target as Component)?.transform ?? (Target as GameObject)?.transform; }
        }
        GameObject TargetObject { get { return Target as GameObject ?? (Target as Component)?.gameObject; } }
        object ColourHolder
        {
            get
            {
                if (Target is SpriteRenderer || Target is Graphic || Target is CanvasGroup) return Target;
                GameObject go = TargetObject;
                if (go == null) return null;
                return (object)go.GetComponent<SpriteRenderer>() ?? (object)go.GetComponent<Graphic>() ?? go.GetComponent<CanvasGroup>();
            }
        }
        protected Color TargetColor
        {
            get
            {
                object h = ColourHolder;
                if (h is SpriteRenderer sr) return sr.color;
                if (h is Graphic g) return g.color;
                if (h is CanvasGroup cg) return new Color(1f, 1f, 1f, cg.alpha);
                return Color.white;
            }
            set
            {
                object h = ColourHolder;
                if (h is SpriteRenderer sr) sr.color = value;
                else if (h is Graphic g) g.color = value;
                else if (h is CanvasGroup cg) cg.alpha = value.a;
            }
        }
        protected float TargetAlpha
        {
            get { return TargetColor.a; }
            set { Color c = TargetColor; c.a = value; TargetColor = c; }
        }
    }

    public class CCFiniteTimeAction : CCAction
    {
        public virtual float Duration { get; set; }
    }

    /// <summary>An action done in one step (duration 0).</summary>
    public class CCActionInstant : CCFiniteTimeAction
    {
        bool done;
        public override void StartWithTarget(object target) { base.StartWithTarget(target); done = false; }
        public override bool IsDone { get { return done; } }
        public override void Step(float dt) { Update(1f); }
        public override void Update(float t) { if (!done) { done = true; Execute(); } }
        protected virtual void Execute() { }
    }

    public class CCCallFunc : CCActionInstant
    {
        readonly Action func;
        public CCCallFunc(Action func) { this.func = func; }
        protected override void Execute() { if (func != null) func(); }
    }

    public class CCActionInterval : CCFiniteTimeAction
    {
        bool firstTick = true;
        public float Elapsed { get; protected set; }
        public CCActionInterval(float duration) { InitWithDuration(duration); }
        public void InitWithDuration(float duration) { Duration = duration; }
        public override bool IsDone { get { return Elapsed >= Duration; } }
        public override void StartWithTarget(object target) { base.StartWithTarget(target); Elapsed = 0f; firstTick = true; }
        public override void Step(float dt)
        {
            // As in cocos2d, the frame the action starts on counts as time 0.
            if (firstTick) { firstTick = false; Elapsed = 0f; } else Elapsed += dt;
            Update(Duration > 0f ? Math.Min(1f, Elapsed / Duration) : 1f);
        }
    }

    public class CCDelayTime : CCActionInterval
    {
        public CCDelayTime(float duration) : base(duration) { }
    }

    /// <summary>Runs its actions one after the other; its duration is the sum of theirs.</summary>
    public class CCSequence : CCActionInterval
    {
        CCFiniteTimeAction[] actions;
        int current = -1;
        public CCSequence(params CCFiniteTimeAction[] actions) : base(0f) { this.actions = actions; }
        /// <summary>
        /// The setter ignores its value in this stub, and the sum of the actions is always used; in
        /// cocos2d, setting a sequence's duration replaces the stored value.
        /// </summary>
        public override float Duration { get { return actions == null ? 0f : actions.Sum(a => a.Duration); } set { } }
        public override void StartWithTarget(object target) { base.StartWithTarget(target); current = -1; }
        public override void Stop() { if (current >= 0) actions[current].Stop(); }
        public override void Update(float t)
        {
            if (actions.Length == 0) return;
            float e = t * Duration, start = 0f;
            if (current < 0) { current = 0; actions[0].StartWithTarget(Target); }
            for (int i = 0; i < current; i++) start += actions[i].Duration;
            while (true)
            {
                CCFiniteTimeAction a = actions[current];
                float d = a.Duration;
                if (current < actions.Length - 1 && e >= start + d)
                {
                    a.Update(1f); a.Stop();
                    start += d;
                    actions[++current].StartWithTarget(Target);
                    continue;
                }
                a.Update(d > 0f ? Mathf.Clamp01((e - start) / d) : 1f);
                return;
            }
        }
        public override CCAction Copy()
        {
            var c = (CCSequence)base.Copy();
            c.actions = actions.Select(a => (CCFiniteTimeAction)a.Copy()).ToArray();
            return c;
        }
    }

    public class CCRepeatForever : CCActionInterval
    {
        CCActionInterval inner;
        public CCRepeatForever(CCActionInterval action) : base(0f) { inner = action; }
        public override bool IsDone { get { return false; } }
        public override void StartWithTarget(object target) { base.StartWithTarget(target); inner.StartWithTarget(target); }
        public override void Stop() { inner.Stop(); }
        public override void Step(float dt)
        {
            inner.Step(dt);
            if (!inner.IsDone) return;
            float over = inner.Elapsed - inner.Duration;
            inner.Stop();
            inner.StartWithTarget(Target);
            inner.Step(0f);
            inner.Step(over);
        }
        public override CCAction Copy()
        {
            var c = (CCRepeatForever)base.Copy();
            c.inner = (CCActionInterval)inner.Copy();
            return c;
        }
    }

    /// <summary>Moves the target's world position to a point (a Vector2 point keeps z).</summary>
    public class CCMoveTo : CCActionInterval
    {
        readonly Vector3 end;
        readonly bool keepZ;
        protected Vector3 start, delta;
        public CCMoveTo(float duration, Vector3 position) : base(duration) { end = position; }
        public CCMoveTo(float duration, Vector2 position) : base(duration) { end = position; keepZ = true; }
        public override void StartWithTarget(object target)
        {
            base.StartWithTarget(target);
            start = TargetTransform.position;
            Vector3 e = keepZ ? new Vector3(end.x, end.y, start.z) : end;
            delta = e - start;
        }
        public override void Update(float t) { TargetTransform.position = start + delta * t; }
    }

    public class CCMoveBy : CCMoveTo
    {
        readonly Vector3 by;
        public CCMoveBy(float duration, Vector3 delta) : base(duration, Vector3.zero) { by = delta; }
        public override void StartWithTarget(object target) { base.StartWithTarget(target); delta = by; }
    }

    /// <summary>Scales the target's local x and y scale to the given factors.</summary>
    public class CCScaleTo : CCActionInterval
    {
        readonly float endX, endY;
        protected float startX, startY, deltaX, deltaY;
        public CCScaleTo(float duration, float scale) : this(duration, scale, scale) { }
        public CCScaleTo(float duration, float scaleX, float scaleY) : base(duration) { endX = scaleX; endY = scaleY; }
        public override void StartWithTarget(object target)
        {
            base.StartWithTarget(target);
            Vector3 s = TargetTransform.localScale;
            startX = s.x; startY = s.y;
            deltaX = endX - startX; deltaY = endY - startY;
        }
        public override void Update(float t)
        {
            Transform tr = TargetTransform;
            tr.localScale = new Vector3(startX + deltaX * t, startY + deltaY * t, tr.localScale.z);
        }
    }

    public class CCScaleBy : CCScaleTo
    {
        readonly float byX, byY;
        public CCScaleBy(float duration, float scale) : base(duration, scale) { byX = scale; byY = scale; }
        public override void StartWithTarget(object target)
        {
            base.StartWithTarget(target);
            deltaX = startX * byX - startX; deltaY = startY * byY - startY;
        }
    }

    /// <summary>Turns the target clockwise (as cocos2d does) by an angle in degrees, about its local z.</summary>
    public class CCRotateBy : CCActionInterval
    {
        readonly float angle;
        float startZ;
        public CCRotateBy(float duration, float deltaAngle) : base(duration) { angle = deltaAngle; }
        public override void StartWithTarget(object target) { base.StartWithTarget(target); startZ = TargetTransform.localEulerAngles.z; }
        public override void Update(float t)
        {
            Transform tr = TargetTransform;
            Vector3 e = tr.localEulerAngles;
            tr.localEulerAngles = new Vector3(e.x, e.y, startZ - angle * t);
        }
    }

    /// <summary>Changes the target's alpha (SpriteRenderer, UI graphic or CanvasGroup, on the target or its GameObject) from its value at start to a given one, in [0, 1].</summary>
    public class CCFadeTo : CCActionInterval
    {
        protected float from, to;
        public CCFadeTo(float duration, float opacity) : base(duration) { to = opacity; }
        public override void StartWithTarget(object target) { base.StartWithTarget(target); from = TargetAlpha; }
        public override void Update(float t) { TargetAlpha = from + (to - from) * t; }
    }

    public class CCFadeIn : CCFadeTo
    {
        public CCFadeIn(float duration) : base(duration, 1f) { }
        public override void StartWithTarget(object target) { base.StartWithTarget(target); from = 0f; }
    }

    public class CCFadeOut : CCFadeTo
    {
        public CCFadeOut(float duration) : base(duration, 0f) { }
        public override void StartWithTarget(object target) { base.StartWithTarget(target); from = 1f; }
    }

    /// <summary>Alpha from a given value to another, whatever the target's alpha was.</summary>
    public class CCActionFadeInCanvasGroup : CCFadeTo
    {
        readonly float start;
        public CCActionFadeInCanvasGroup(float duration, float from, float to) : base(duration, to) { start = from; }
        public override void StartWithTarget(object target) { base.StartWithTarget(target); from = start; }
    }

    public class CCActionFadeOutCanvasGroup : CCActionFadeInCanvasGroup
    {
        public CCActionFadeOutCanvasGroup(float duration, float from, float to) : base(duration, from, to) { }
    }

    public class CCActionFadeInImage : CCActionFadeInCanvasGroup
    {
        public CCActionFadeInImage(float duration, float from, float to) : base(duration, from, to) { }
    }

    public class CCActionFadeOutImage : CCActionFadeInCanvasGroup
    {
        public CCActionFadeOutImage(float duration, float from, float to) : base(duration, from, to) { }
    }

    /// <summary>Changes the target's colour (r, g, b in [0, 1]; alpha kept).</summary>
    public class CCTintTo : CCActionInterval
    {
        readonly float r, g, b;
        Color start;
        public CCTintTo(float duration, float red, float green, float blue) : base(duration) { r = red; g = green; b = blue; }
        public override void StartWithTarget(object target) { base.StartWithTarget(target); start = TargetColor; }
        public override void Update(float t)
        {
            TargetColor = new Color(start.r + (r - start.r) * t, start.g + (g - start.g) * t, start.b + (b - start.b) * t, TargetColor.a);
        }
    }

    /// <summary>Changes a RectTransform's sizeDelta to a width and height.</summary>
    public class CCResizeTo : CCActionInterval
    {
        readonly Vector2 end;
        Vector2 start;
        public CCResizeTo(float duration, float width, float height) : base(duration) { end = new Vector2(width, height); }
        RectTransform Rect { get { return TargetTransform as RectTransform; } }
        public override void StartWithTarget(object target) { base.StartWithTarget(target); start = Rect.sizeDelta; }
        public override void Update(float t) { Rect.sizeDelta = start + (end - start) * t; }
    }
}

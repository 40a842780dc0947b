using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Frame animator of an entity's sprite. A clip is one animation (in one orientation, for units):
/// FRAMES_PER_CLIP frames of FRAME_DELAY seconds each, so a clip lasts one second, and the frame of
/// a callback is a time (frame 5 is reached 0.5 s in). update(dt) moves the current clip on, shows
/// the frame it reaches and runs the callbacks set on every frame passed (once per pass). Actions are
/// states shown on the sprite while they are on (rage, poison, ...): each tints it.
/// Animators registered with scheduleUpdate are stepped by updateScheduled(dt), once a battle frame,
/// while their update is allowed; their actions' timers run down even while it is not.
/// </summary>
public class AnimatorSystem
{
    [Flags]
    public enum ActionFlags
    {
        None = 0,
        Rage = 1,
        Poison = 2,
        Heal = 4,
        Revive = 8,
        GettingPosses = 16,
        Possesed = 32
    }

    public const int FRAMES_PER_CLIP = 10;
    public const float FRAME_DELAY = 0.1f;

    private class Clip
    {
        public Sprite[] frames;
        public bool looping;
        public IDictionary<int, IList<Action>> actionFrames = new Dictionary<int, IList<Action>>();
    }

    private static readonly List<AnimatorSystem> scheduled = new List<AnimatorSystem>();

    private Transform spriteTransform;
    private SpriteRenderer spriteRenderer;
    private readonly IDictionary<string, Clip> clips = new Dictionary<string, Clip>();
    private Clip curClip;
    private string curKey;
    private float stateTime;
    private int lastStep = -1;
    private int curFrame;
    private float speed = 1f;
    private bool allowUpdate = true;
    private Color color = Color.white;
    private ActionFlags actions;
    private readonly IDictionary<ActionFlags, float> actionTimeLeft = new Dictionary<ActionFlags, float>();

    /// <summary>Name of the animation playing (e.g. "walk").</summary>
    public string animName;

    public AnimatorSystem(Transform spriteTransform)
    {
        setTransform(spriteTransform);
    }

    public void setTransform(Transform spriteTransform)
    {
        this.spriteTransform = spriteTransform;
        spriteRenderer = spriteTransform != null ? spriteTransform.GetComponent<SpriteRenderer>() : null;
    }

    protected Transform getTransform()
    {
        return spriteTransform;
    }

    /// <summary>Forgets clips, actions, tint and speed, for a new owner.</summary>
    protected void reset()
    {
        clips.Clear();
        curClip = null;
        curKey = null;
        animName = null;
        stateTime = 0f;
        lastStep = -1;
        curFrame = 0;
        speed = 1f;
        allowUpdate = true;
        color = Color.white;
        actions = ActionFlags.None;
        actionTimeLeft.Clear();
        applyColor();
    }

    /// <summary>Makes a clip of the frames "&lt;exportName&gt;_0001", "_0002", ... of the sprite sheet.</summary>
    protected bool loadClip(string key, string exportName, SpriteInfo spriteInfo, bool looping)
    {
        if (spriteInfo == null)
        {
            return false;
        }
        Clip clip = new Clip();
        clip.looping = looping;
        clip.frames = new Sprite[FRAMES_PER_CLIP];
        for (int i = 0; i < FRAMES_PER_CLIP; i++)
        {
            clip.frames[i] = SpriteCache<GarnoVikSpriteCache>.Instance.spriteFrameByName(exportName + "_" + (i + 1).ToString("D4"), spriteInfo.fileName);
        }
        clips[key] = clip;
        return true;
    }

    /// <summary>The callbacks run when the clip reaches frame; false if there is no such clip.</summary>
    protected bool setClipActionFrames(string key, int frame, IList<Action> frameActions)
    {
        Clip clip;
        if (!clips.TryGetValue(key, out clip))
        {
            return false;
        }
        clip.actionFrames[frame] = frameActions;
        return true;
    }

    /// <summary>
    /// Plays a clip. The same clip keeps playing unless restart is set; any other starts at time 0.
    /// </summary>
    protected bool playClip(string key, string name, bool restart)
    {
        Clip clip;
        if (!clips.TryGetValue(key, out clip))
        {
            return false;
        }
        animName = name;
        if (key != curKey || restart)
        {
            curKey = key;
            curClip = clip;
            setStateTime(0f);
        }
        return true;
    }

    protected float getClipDuration(string key)
    {
        Clip clip;
        return clips.TryGetValue(key, out clip) ? clip.frames.Length * FRAME_DELAY : 0f;
    }

    /// <summary>Seconds from the start of a clip until it shows frame.</summary>
    public float getDurationUntilFrame(int frame)
    {
        return frame * FRAME_DELAY;
    }

    public int getCurFrameNumber()
    {
        return curFrame;
    }

    /// <summary>Moves the clip to a time; the frame there (and its callbacks) comes on the next update.</summary>
    public void setStateTime(float time)
    {
        stateTime = time;
        lastStep = stepAt(time) - 1;
    }

    public void setSpeed(float speed)
    {
        this.speed = speed;
    }

    public void setAllowUpdate(bool allow)
    {
        allowUpdate = allow;
    }

    /// <summary>Base tint of the sprite; the actions on tint on top of it.</summary>
    public void setColor(Color color)
    {
        this.color = color;
        applyColor();
    }

    /// <summary>Turns an action on, for duration seconds (0: until finishAction).</summary>
    public void addAction(ActionFlags action, float duration = 0f)
    {
        actions |= action;
        if (duration > 0f)
        {
            actionTimeLeft[action] = duration;
        }
        else
        {
            actionTimeLeft.Remove(action);
        }
        applyColor();
    }

    public void finishAction(ActionFlags action)
    {
        actions &= ~action;
        actionTimeLeft.Remove(action);
        applyColor();
    }

    /// <summary>Moves the current clip on by dt (times the speed) and runs the frame callbacks passed.</summary>
    public virtual void update(float dt)
    {
        if (curClip == null)
        {
            return;
        }
        stateTime += dt * speed;
        int step = stepAt(stateTime);
        int numFrames = curClip.frames.Length;
        Clip clip = curClip;
        for (int s = lastStep + 1; s <= step; s++)
        {
            if (!clip.looping && s >= numFrames)
            {
                break;
            }
            int frame = clip.looping ? s % numFrames : s;
            showFrame(frame);
            IList<Action> frameActions;
            if (clip.actionFrames.TryGetValue(frame, out frameActions))
            {
                for (int i = 0; i < frameActions.Count; i++)
                {
                    frameActions[i]();
                }
            }
            // A callback may have started another clip.
            if (clip != curClip)
            {
                return;
            }
        }
        lastStep = step;
    }

    /// <summary>Registers for updateScheduled.</summary>
    public void scheduleUpdate()
    {
        if (!scheduled.Contains(this))
        {
            scheduled.Add(this);
        }
    }

    public virtual void finalize()
    {
        scheduled.Remove(this);
        allowUpdate = false;
    }

    /// <summary>Steps every scheduled animator by dt; called once a battle frame.</summary>
    public static void updateScheduled(float dt)
    {
        for (int i = scheduled.Count - 1; i >= 0; i--)
        {
            if (i >= scheduled.Count)
            {
                continue;
            }
            AnimatorSystem anim = scheduled[i];
            anim.updateActions(dt);
            if (anim.allowUpdate)
            {
                anim.update(dt);
            }
        }
    }

    /// <summary>Forgets every scheduled animator (when the battle map is closed).</summary>
    public static void clearScheduled()
    {
        scheduled.Clear();
    }

    private void updateActions(float dt)
    {
        if (actionTimeLeft.Count == 0)
        {
            return;
        }
        List<ActionFlags> timed = new List<ActionFlags>(actionTimeLeft.Keys);
        for (int i = 0; i < timed.Count; i++)
        {
            float left = actionTimeLeft[timed[i]] - dt;
            if (left <= 0f)
            {
                finishAction(timed[i]);
            }
            else
            {
                actionTimeLeft[timed[i]] = left;
            }
        }
    }

    private static int stepAt(float time)
    {
        // The small margin keeps 0.5 s on frame 5 despite float rounding.
        return (int)(time / FRAME_DELAY + 0.0001f);
    }

    private void showFrame(int frame)
    {
        curFrame = frame;
        if (spriteRenderer != null)
        {
            spriteRenderer.sprite = curClip.frames[frame];
        }
    }

    private static Color actionTint(ActionFlags action)
    {
        switch (action)
        {
            case ActionFlags.Rage: return new Color(1f, 0.5f, 0.5f);
            case ActionFlags.Poison: return ColorExtensions.PoisonColor;
            case ActionFlags.Heal: return new Color(1f, 1f, 0.6f);
            case ActionFlags.Revive: return new Color(1f, 1f, 1f, 0.5f);
            case ActionFlags.GettingPosses:
            case ActionFlags.Possesed: return new Color(0.7f, 0.45f, 1f);
            default: return Color.white;
        }
    }

    private void applyColor()
    {
        if (spriteRenderer == null)
        {
            return;
        }
        Color c = color;
        foreach (ActionFlags action in Enum.GetValues(typeof(ActionFlags)))
        {
            if (action != ActionFlags.None && (actions & action) != 0)
            {
                Color t = actionTint(action);
                c = new Color(c.r * t.r, c.g * t.g, c.b * t.b, c.a * t.a);
            }
        }
        spriteRenderer.color = c;
    }
}

using System;
using System.Collections.Generic;
using UnityEngine;
using Cocos2D;

/// <summary>
/// Frame clock for the animations of a building or a world-map node. Animations are registered by
/// name from a sprite sheet; setAnim picks one, update moves its time on, and the actions tied to a
/// frame run when the animation reaches that frame. scheduleUpdate lets the cocos2d action manager
/// step it once a frame until finalize. The sheets carry no frame lists, so the frame shown on the
/// renderer is left as the building set it.
/// </summary>
public class BuildingAnimatorSystem
{
    private class Anim
    {
        public string exportName;
        public bool looping;
        public float delayPerUnit;
        public short loops;
        public readonly Dictionary<int, IList<Action>> actionFrames = new Dictionary<int, IList<Action>>();
    }

    /// <summary>Steps its animator once a frame while the animator stays scheduled.</summary>
    private class Ticker : CCAction
    {
        private readonly BuildingAnimatorSystem _sys;
        public Ticker(BuildingAnimatorSystem sys) { _sys = sys; }
        public override bool IsDone { get { return !_sys._scheduled; } }
        public override void Step(float dt) { _sys.update(dt); }
    }

    private readonly Dictionary<string, Anim> _anims = new Dictionary<string, Anim>();
    private Transform _transform;
    private MonoBehaviour _owner;
    private Anim _current;
    private string _currentName;
    private int _orientation;
    private float _stateTime;
    private int _frame = -1;
    private bool _scheduled;

    public BuildingAnimatorSystem(Transform spriteTransform)
    {
        _transform = spriteTransform;
    }

    public void setTransform(Transform spriteTransform)
    {
        _transform = spriteTransform;
    }

    public void init(MonoBehaviour owner)
    {
        _owner = owner;
    }

    /// <summary>
    /// Registers animName as the sheet animation exportAnimName. True when the sheet holds it.
    /// delayPerUnit is the time of one frame; loops is the number of plays (-1: for ever).
    /// </summary>
    public bool loadAnimation(string exportAnimName, string animName, SpriteInfo spInfo, bool looping, float delayPerUnit, short skip, short loops)
    {
        Anim anim;
        if (!_anims.TryGetValue(animName, out anim))
        {
            anim = new Anim();
            _anims[animName] = anim;
        }
        anim.exportName = exportAnimName;
        anim.looping = looping;
        anim.delayPerUnit = delayPerUnit;
        anim.loops = loops;
        return spInfo != null && spInfo.animationsDic.ContainsKey(exportAnimName);
    }

    /// <summary>Plays animName from its start; an animation that was never loaded leaves the current one playing.</summary>
    public void setAnim(string animName, int orientation = 0)
    {
        Anim anim;
        if (!_anims.TryGetValue(animName, out anim))
            return;
        _current = anim;
        _currentName = animName;
        _orientation = orientation;
        _stateTime = 0f;
        _frame = -1;
    }

    public string getAnimName()
    {
        return _currentName;
    }

    /// <summary>The actions run each time animName reaches frame.</summary>
    public void setActionFrames(string animName, int frame, IList<Action> actions)
    {
        Anim anim;
        if (!_anims.TryGetValue(animName, out anim))
        {
            anim = new Anim { delayPerUnit = 1f, loops = -1 };
            _anims[animName] = anim;
        }
        anim.actionFrames[frame] = actions;
    }

    /// <summary>Moves the current animation on by dt seconds, running the actions of every frame it reaches.</summary>
    public void update(float dt)
    {
        if (_current == null)
            return;
        _stateTime += dt;
        int frame = _current.delayPerUnit > 0f ? Mathf.FloorToInt(_stateTime / _current.delayPerUnit) : 0;
        while (_frame < frame)
        {
            ++_frame;
            IList<Action> actions;
            if (_current.actionFrames.TryGetValue(_frame, out actions))
                foreach (Action action in actions)
                    action();
        }
    }

    /// <summary>From now on the animation is stepped every frame, until finalize.</summary>
    public void scheduleUpdate()
    {
        if (_scheduled)
            return;
        _scheduled = true;
        Singleton<CCActionManager>.Instance.AddAction(new Ticker(this), _owner != null ? _owner : this);
    }

    public void finalize()
    {
        _scheduled = false;
        _current = null;
        _currentName = null;
    }
}

using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Animator of a unit's sprite (pooled in PoolSystem.unitAnimSysPool). A clip is kept per
/// animation and orientation; the west-facing orientations play the east-facing clips mirrored.
/// The attack clip carries the weapon's shot on its action frame (set from AnimationModel), so the
/// shot's timing comes from the data. The sprite's sorting order follows the unit's cell.
/// </summary>
public class UnitAnimatorSystem : AnimatorSystem
{
    private Unit owner;
    private Utils.Orientation orientation = Utils.Orientation.Or_E;
    private int sortedCellX = int.MinValue;
    private int sortedCellY = int.MinValue;

    public UnitAnimatorSystem(Transform spriteTransform) : base(spriteTransform)
    {
    }

    /// <summary>Binds the animator to a unit, forgetting what a former owner loaded.</summary>
    public void init(Unit owner)
    {
        this.owner = owner;
        reset();
        sortedCellX = sortedCellY = int.MinValue;
    }

    /// <summary>
    /// Loads the clip of an animation for one orientation from the sheet's frames named after
    /// exportName. numOrientations is how many orientations the unit's animations come in.
    /// </summary>
    public bool loadAnimation(string exportName, string anim, SpriteInfo spriteInfo, bool looping, Utils.Orientation or, byte numOrientations)
    {
        return loadClip(clipKey(anim, or), exportName, spriteInfo, looping);
    }

    public void setActionFrames(string anim, Utils.Orientation or, int frame, IList<Action> actions)
    {
        setClipActionFrames(clipKey(anim, or), frame, actions);
    }

    /// <summary>
    /// Plays anim facing or. Mode 0 keeps the animation running if it already plays in that
    /// orientation; any other mode starts it again from its first frame.
    /// </summary>
    public void setAnim(string anim, Utils.Orientation or, int mode = 0)
    {
        orientation = or;
        Transform t = getTransform();
        if (t != null)
        {
            Utils.Orientation shown = or;
            Utils.setOrientation(ref shown, t);
        }
        playClip(clipKey(anim, or), anim, mode != 0);
    }

    /// <summary>Plays anim in the orientation the unit faces now.</summary>
    public void setAnim(string anim, int mode)
    {
        setAnim(anim, orientation, mode);
    }

    public float getAnimDurationSec(string anim, Utils.Orientation or)
    {
        return getClipDuration(clipKey(anim, or));
    }

    public float getAnimDurationUntilFrame(short frame, string anim, Utils.Orientation or)
    {
        return getDurationUntilFrame(frame);
    }

    /// <summary>Draws the unit in front of what lies behind its cell.</summary>
    public void updateSortingOrder()
    {
        Transform t = getTransform();
        if (owner == null || owner.cell == null || t == null)
        {
            return;
        }
        sortedCellX = owner.cell.x;
        sortedCellY = owner.cell.y;
        SpriteRenderer sr = t.GetComponent<SpriteRenderer>();
        if (sr != null)
        {
            sr.sortingOrder = TileUtils.calculateLayerSortingOrder(owner.cell, Constants.BATTLE_MAP_GRID_SPACE.numCols);
        }
    }

    public override void update(float dt)
    {
        base.update(dt);
        if (owner != null && owner.cell != null && (owner.cell.x != sortedCellX || owner.cell.y != sortedCellY))
        {
            updateSortingOrder();
        }
    }

    /// <summary>Stops updating and goes back to the pool.</summary>
    public override void finalize()
    {
        base.finalize();
        owner = null;
        PoolSystem.unitAnimSysPool.free(this);
    }

    /// <summary>Clip name of an animation; a west-facing orientation uses its east-facing clip.</summary>
    private static string clipKey(string anim, Utils.Orientation or)
    {
        if (or == Utils.Orientation.Or_W) or = Utils.Orientation.Or_E;
        else if (or == Utils.Orientation.Or_NW) or = Utils.Orientation.Or_NE;
        else if (or == Utils.Orientation.Or_SW) or = Utils.Orientation.Or_SE;
        return anim + "/" + (int)or;
    }
}

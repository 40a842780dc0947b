using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The weapons of a unit or defence building: a default weapon, maybe more, and the one in use.
/// It fires the weapon in use at its owner's target. A unit shoots on its attack animation's action
/// frame: the frame calls shootNextFrame, and the unit's next update reads the shot with
/// canShootNextFrameAndReset. A target is only shot once it has been the target for reactionTime
/// seconds (0 for every owner here).
/// </summary>
public class WeaponSystem
{
    private BattleMapGameEntity owner;
    private float reactionTime;
    private float aimAccuracy;
    private float aimPersistance;

    private List<Weapon> weapons = new List<Weapon>(2);
    private Weapon defaultWeapon;
    private Weapon currentWeapon;

    private bool shootNext;

    private BattleMapGameEntity aimedTarget;
    private double aimedSinceSec;

    public WeaponSystem(BattleMapGameEntity owner, float reactionTime, float aimAccuracy, float aimPersistance, Weapon defaultWeapon)
    {
        this.owner = owner;
        this.reactionTime = reactionTime;
        this.aimAccuracy = aimAccuracy;
        this.aimPersistance = aimPersistance;
        this.defaultWeapon = defaultWeapon;
        currentWeapon = defaultWeapon;
        weapons.Add(defaultWeapon);
    }

    public void addWeapon(Weapon weapon)
    {
        weapons.Add(weapon);
    }

    public Weapon getDefaultWeapon()
    {
        return defaultWeapon;
    }

    public Weapon getCurrentWeapon()
    {
        return currentWeapon;
    }

    /// <summary>Takes the weapon of a type into use, if the owner has one.</summary>
    public void changeWeapon(int type)
    {
        for (int i = 0; i < weapons.Count; i++)
        {
            if (weapons[i].getWeaponType() == type)
            {
                currentWeapon = weapons[i];
                return;
            }
        }
    }

    /// <summary>
    /// Takes the weapon with rounds left that most wants the current target; the default weapon
    /// unless another scores higher.
    /// </summary>
    public void selectWeapon()
    {
        BattleMapGameEntity target = owner.getTargetSys().getTarget();
        currentWeapon = defaultWeapon;
        if (target == null)
        {
            return;
        }
        float best = defaultWeapon.getDesirability(target);
        for (int i = 0; i < weapons.Count; i++)
        {
            Weapon w = weapons[i];
            if (w == defaultWeapon || w.getNumShootsRemaining() <= 0)
            {
                continue;
            }
            float score = w.getDesirability(target);
            if (score > best)
            {
                best = score;
                currentWeapon = w;
            }
        }
    }

    /// <summary>Called on the attack animation's action frame.</summary>
    public void shootNextFrame()
    {
        shootNext = true;
    }

    /// <summary>True once after each shootNextFrame.</summary>
    public bool canShootNextFrameAndReset()
    {
        bool shoot = shootNext;
        shootNext = false;
        return shoot;
    }

    /// <summary>Fires the weapon in use at the centre of the owner's target, if it has one.</summary>
    public void takeAimAndShoot()
    {
        BattleMapGameEntity target = owner.getTargetSys().getTarget();
        if (target == null)
        {
            aimedTarget = null;
            return;
        }
        double now = SingletonEntity<GlobalTimePlanner>.Instance.battleNowSec();
        if (target != aimedTarget)
        {
            aimedTarget = target;
            aimedSinceSec = now;
        }
        if (now - aimedSinceSec < reactionTime)
        {
            return;
        }
        currentWeapon.shootAt(target.getCenter());
    }

    public void shootAt(Vector2 pos)
    {
        currentWeapon.shootAt(pos);
    }

    public void render()
    {
        currentWeapon.render();
    }
}

using UnityEngine;

/// <summary>
/// Moves in a straight line from origin, either to the target or for a fixed life distance.
/// </summary>
public class LinealLocomotion : ProjectileLocomotion
{
    Vector2 desplacement;
    public LinealLocomotion(Projectile proj)  : base(proj){

        Vector2 translation = proj.targetPos - proj.origin;
        // LifeTime 0 means stop at the target. Otherwise travel Speed*LifeTime along the aim
        // direction, e.g. speed 5 and life 2 gives 10 units past or short of the target.
        if (proj.projModel.LifeTime == 0)
        {
            this.desplacement = translation;
        }
        else
        {
            float maximumLifeTrans = proj.projModel.Speed * proj.projModel.LifeTime;
            this.desplacement = translation.normalized * maximumLifeTrans;
        }

        // Time equals distance over speed, e.g. 10 units at speed 5 gives 2.
        this.duration = Utils.fastMagnitude(this.desplacement.sqrMagnitude) / proj.projModel.Speed;
    }

    public override void update(float dt ){

        //update the time elapsed
        elapsed += dt;


        if (elapsed <= duration)
        {
            //addition of the new Vector2 to get desplacement
            proj.setPos( proj.origin + desplacement * elapsed / duration);


            //update the cell the projectile is in
            proj.updateCellFromPos(Constants.BATTLE_MAP_GRID_SPACE);
        }
    }
}

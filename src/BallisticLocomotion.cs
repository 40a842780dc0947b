using UnityEngine;

/// <summary>
/// Moves the projectile along a precomputed Bezier arc, chosen by projectile name and grid offset.
/// </summary>
public class BallisticLocomotion : ProjectileLocomotion
{

    public Cocos2D.CCBezierConfig bezConfig;
    public BallisticLocomotion(Projectile proj) : base(proj){

        Point end_point = GridExtensions.worldSpaceToGridSpace(proj.targetPos, Constants.BATTLE_MAP_GRID_SPACE);
        Point start_point = GridExtensions.worldSpaceToGridSpace(proj.origin, Constants.BATTLE_MAP_GRID_SPACE);

        // The arc is looked up by the grid cell difference, so equal cell offsets share the same
        // curve.
        bezConfig = proj.battleMap.getTPS().getBezierConfig(proj.projModel.Name, end_point - start_point);
        // calc total distance in nodes
        this.duration = bezConfig.nPointsLen /  proj.projModel.Speed;
    
    }

   public override void update(float dt)
    {
        //update the time elapsed
        elapsed += dt;

        // Once elapsed passes duration the position is no longer updated; the last lerp value
        // stays.
        if (elapsed < this.duration) {

            // evaluate p.pos on percent of elapsed time
            proj.setPos(bezConfig.lerp(elapsed / duration, proj.origin.x, proj.origin.y));


            //update the cell the projectile is in
            proj.updateCellFromPos(Constants.BATTLE_MAP_GRID_SPACE);
        }
    }
}

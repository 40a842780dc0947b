/*
 * Cone region. A cell footprint touches it only when it passes the inherited tile-range ellipse
 * test and the angle between dir and the line joining the two world-space centres is at most half
 * of coneAngleD. The constructor draws both edges of the cone as debug lines.
 */
using UnityEngine;

public class TriggerRegionTileCone : GameTriggerRegionTileCircle {
  private Vector2 dir;
  private float coneAngleD;
  private Vector2 center;

  public TriggerRegionTileCone(Point lowerLeft, int width, int height, int tileRange, Vector2 dir, float coneAngleD) : base(lowerLeft, width, height, tileRange) {
    this.dir = dir;
    this.coneAngleD = coneAngleD;
    // Integer halves pick the centre cell, so a 3x3 footprint at (4,4) gives (5,5).
    this.center = (lowerLeft + new Point(width/2, height/2)).gridSpaceToWorldSpace(Constants.BATTLE_MAP_GRID_SPACE);
    this.leftSideDebug = Quaternion.Euler(0, 0, -coneAngleD/2) * dir;
    this.rightSideDebug = Quaternion.Euler(0, 0, +coneAngleD/2) * dir;
    DebugUtils.drawLine(center, center + leftSideDebug * 5, Color.red, 1f, true, false);
    DebugUtils.drawLine(center, center + rightSideDebug * 5, Color.yellow, 1f, true, false);
  }

  public override bool isTouching(Point centerOther, int cellsWidth, int cellsHeight) {
    bool res = base.isTouching(centerOther, cellsWidth, cellsHeight);
    if (res) {
      // The angle is unsigned, so a 60-degree cone accepts up to 30 degrees on either side of dir.
      centerOther.x += cellsWidth/2;
      centerOther.y += cellsHeight/2;
      Vector2 centerOtherWS = centerOther.gridSpaceToWorldSpace(Constants.BATTLE_MAP_GRID_SPACE);
      Vector2 dirBetweenCenters = centerOtherWS - center;
      float angleBetween = Vector2.Angle(dir, dirBetweenCenters);
      res = angleBetween <= (coneAngleD / 2);
      
    }
    return res;
  }
  
  private Vector2 leftSideDebug;
  private Vector2 rightSideDebug;
  
  /// <summary>
  /// Uses the same scan as the circle, but each cell must pass the cone test.
  /// </summary>
  public override void render() {
    Point centerRect = new Point(-tileRange * 2, -tileRange * 2);
    for(int y = 0; y < tileRange * 4; y++) {
      for(int x = 0; x < tileRange * 4; x++) {
        Point cell = centerRect + new Point(x, y) + lowerLeft;
        if (isTouching(cell, 1, 1)) {
          Vector3 world = cell.gridSpaceToWorldSpace(Constants.BATTLE_MAP_GRID_SPACE);
          DebugUtils.drawCircle(world, 0.02f, Color.magenta, 3, 1f, true, false);
        }
      }
    }
  }
}

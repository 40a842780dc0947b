/*
 * Rectangle of grid cells built by GameTrigger.addRectTileRegion. A footprint touches it when
 * TileUtils.cellGroupInCellGroupEqual accepts both cell groups, and render draws debug markers
 * over the rectangle.
 */
using UnityEngine;

class GameTriggerRegionTileRectangle : GameTriggerRegion {
  private Point triggerLowerLeft;
  private int triggerWidth;
  private int triggerHeight;
	
  public GameTriggerRegionTileRectangle(Point bottomLeft, int width, int height) {
    triggerLowerLeft = bottomLeft;
    triggerWidth = width;
    triggerHeight = height;
  }
	
  public override bool isTouching(Point entityLowerLeftOther, int entityW, int entityH) {
    return TileUtils.cellGroupInCellGroupEqual(triggerLowerLeft.x, triggerLowerLeft.y, this.triggerWidth, this.triggerHeight, entityLowerLeftOther.x, entityLowerLeftOther.y, entityW, entityH);
  }
	
  public override void render() {
    Point centerRect = triggerLowerLeft;
    // The bounds are inclusive, so a 3x3 region draws a 4x4 grid of 16 markers.
    for(int y = 0; y <= triggerHeight; y++) {
      for(int x = 0; x <= triggerWidth; x++) {
        Point cell = centerRect + new Point(x, y);
        Vector3 world = cell.gridSpaceToWorldSpace(Constants.BATTLE_MAP_GRID_SPACE);
        DebugUtils.drawCircle(world, 0.02f, Color.red, 3, 3f, false, true);
      }
    }
  }
}

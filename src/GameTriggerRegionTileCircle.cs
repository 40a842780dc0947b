/*
 * Region of cells within tileRange of a footprint, tested by TileUtils.insideRangeEllipse with a
 * less-or-equal comparison; render marks each qualifying cell in red.
 */
using UnityEngine;

public class GameTriggerRegionTileCircle : GameTriggerRegion {
  protected Point lowerLeft;
  protected int width;
  protected int height;
  protected int tileRange;
    
  public GameTriggerRegionTileCircle(Point lowerLeft, int width, int height, int tileRange) {
    this.lowerLeft = lowerLeft;
    this.width = width;
    this.height = height;
    this.tileRange = tileRange;
  }

  public override bool isTouching(Point centerOther, int cellsWidth, int cellsHeight) {
    return TileUtils.insideRangeEllipse(lowerLeft, width, height, centerOther, cellsWidth, cellsHeight, tileRange, Comparation.lessOrEqual);
  }
	
  public override void render() {
    // Scans a square 4*tileRange wide that starts 2*tileRange below and left of lowerLeft, testing
    // each cell as a 1x1 footprint; range 3 scans 12x12 cells from lowerLeft-(6,6).
    Point centerRect = new Point(-tileRange * 2, -tileRange * 2);
    for(int y = 0; y < tileRange * 4; y++) {
      for(int x = 0; x < tileRange * 4; x++) {
        Point cell = centerRect + new Point(x, y) + lowerLeft;
        if (TileUtils.insideRangeEllipse(lowerLeft, width, height, cell, 1, 1, tileRange, Comparation.lessOrEqual)) {
          Vector3 world = cell.gridSpaceToWorldSpace(Constants.BATTLE_MAP_GRID_SPACE);
          DebugUtils.drawCircle(world, 0.02f, Color.red, 3, 5f, false, true);
        }
      }
    }
  }
}

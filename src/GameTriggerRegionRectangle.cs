/*
 * World-space rectangle region between two corner points that answers only the position-and-radius
 * touching test.
 */
using UnityEngine;

class GameTriggerRegionRectangle : GameTriggerRegion {
	
  Rectangle rect;
  
  public GameTriggerRegionRectangle(Vector2 bottomLeft, Vector2 topRight) {
    rect = new Rectangle(bottomLeft, topRight.x - bottomLeft.x, topRight.y - bottomLeft.y);
  }
	
  public override bool isTouching(Vector2 pos, float EntityRadius) {
    // A nonzero radius becomes a square of side EntityRadius centred on pos; a radius of zero
    // tests the point alone.
    if (EntityRadius != 0) {
      Vector2 boundingBoxBottomLeft = new Vector2(pos.x - EntityRadius * .5f, pos.y - EntityRadius * .5f);
      Rectangle boundingBox = new Rectangle(boundingBoxBottomLeft, EntityRadius, EntityRadius);
      return rect.Overlap(boundingBox, true);
    }
    return rect.Contain(pos);
  }
	
  public override void render() {
  }
}

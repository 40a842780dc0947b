/*
 * Base region whose isTouching overloads both return false and whose render draws nothing, so each
 * shape overrides the test it supports.
 */
using UnityEngine;

public class GameTriggerRegion {
  public enum Shape {
    Circular,
    Cone,
    Rect
  }
  public GameTriggerRegion() {
    
  }

  public virtual bool isTouching(Vector2 EntityPos, float EntityRadius) {
    return false;
  }

  public virtual bool isTouching(Point centerOther, int cellsWidth, int cellsHeightt) {
    return false;
  }

  public virtual void render() {
    
  }
}

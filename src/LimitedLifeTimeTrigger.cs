/*
 * Trigger that waits startDelay seconds, stays active for durationActive seconds, then flags
 * itself for removal, all driven by update each frame. Its tryTrigger overloads raise OnTrigger
 * when the entity's footprint touches the region.
 */
using UnityEngine;

public class LimitedLifeTimeTrigger : GameTrigger {
    protected float startDelay;
    protected float durationActive;
    
    public LimitedLifeTimeTrigger() : base() { }
    
    public bool init(BattleMap world, AffectToTeam affectTeam, AffectToEntities affectEntities, 
                     bool shared, TID TID, float targetPerSec, Point centerCell, float startDelay, float durationActive) {
        base.init(world, affectTeam, affectEntities, shared, TID, targetPerSec, centerCell);
        this.startDelay = startDelay;
        // A positive delay starts the trigger inactive, replacing the active state set by the base
        // init.
        this.active = this.startDelay <= 0;
        this.durationActive = durationActive;
        return true;
    }

    public override void update(float dt) {
        // The delay and the duration run one after the other: startDelay 1 and durationActive 2 at
        // dt 0.5 activate the trigger on frame 2 and expire it on frame 6.
        if (this.startDelay > 0) {
        this.startDelay -= dt;
        if (this.startDelay <= 0) {
            setActive();
        }
    } else if (this.active) {
        this.durationActive -= dt;
        if (this.durationActive <= 0) {
        setInactive();
        setToBeRemovedFromGame();
      }
    }
  }

  public void addBlinkBehavior() {
    GenericSpriteRendererCtrl spriteCtrl = myTransform.Search<GenericSpriteRendererCtrl>("Range");
    customizationSys.addGenericSpriteRendererCtrl("range", spriteCtrl);
    int blinkTimes = 3;
    // Uses startDelay and durationActive as they are at the time of the call, so call this after
    // init.
    setCustommizationBlinkBy("range", startDelay + durationActive + 3f, 1f, blinkTimes, true, 0f, 1f);
  }

  protected void addTransparentBehavior(float fadeTime)
    {
        var spriteCtrl = myTransform.Search<GenericSpriteRendererCtrl>("Range");
        customizationSys.addGenericSpriteRendererCtrl("range", spriteCtrl);
        if (spriteCtrl != null)
            spriteCtrl.fadeTo(fadeTime, 0);
    }

  public override void tryTrigger(Building building) {
    // Buildings are located by getBlockingPivotCell rather than by cell.
    bool isTouching = isTouchingGameTrigger(building.getBlockingPivotCell(), building.cellsCollW, building.cellsCollH);
    if (isTouching) {
      onTrigger(building);
    }
  }
	
  public override void tryTrigger(BattleMapGameEntity entity) {
    bool isTouching = isTouchingGameTrigger(entity.cell, entity.cellsCollW, entity.cellsCollH);
    if (isTouching) {
      onTrigger(entity);
    }
  }
}

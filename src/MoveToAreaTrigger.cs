/*
 * Two-stage area trigger. An entity entering the outer circle (Radius) is sent
 * Msg_AffectedByMoveToAreaTrigger, and once it also reaches the inner circle (MinRadius) it is
 * sent Msg_TriggerEffectCompleted. Progress for each entity is kept in targeted, so each message
 * goes to an entity once unless triggerAgain resets an entity that has not completed.
 */
using System.Collections.Generic;
using UnityEngine;

public class MoveToAreaTrigger : LimitedLifeTimeTrigger {

  private const byte STATE_UNIT_NOT_TRIGGERED = 0;
  private const byte STATE_UNIT_TRIGGERED = 1;
  private const byte STATE_UNIT_COMPLETED = 2;

  //key:entityID
  //value: State 1, 2
  private Dictionary<int, byte> targeted;
  /// <summary>
  /// Inner circle of MinRadius tiles, checked only for entities already marked as triggered.
  /// </summary>
  private GameTriggerRegionTileCircle smallRegionOfInfluence;

  public MoveToAreaTrigger() : base() { }

  public bool init(BattleMap world, SpellModel spellModel, Point centerCell) {
    this.addCircularTileRegion(centerCell, 1, 1, spellModel.Radius);
    this.smallRegionOfInfluence = new GameTriggerRegionTileCircle(centerCell, 1, 1, spellModel.MinRadius);
    this.targeted = new Dictionary<int, byte>();
    addBlinkBehavior();
    return true;
  }

  public override void render() {
    // Region debug drawing happens only while drawTriggers is set.
    if (Singleton<DebugConstants>.Instance.drawTriggers) {
      base.render();
    }
  }

  public override void tryTrigger(BattleMapGameEntity entity) {
    int entityID = entity.getID();
    byte state;
    bool alreadyTargetedOrCompleted = targeted.TryGetValue(entityID, out state);
    // A missing entry means the entity has not been triggered; STATE_UNIT_NOT_TRIGGERED is never
    // stored.
    if (!alreadyTargetedOrCompleted) {
      if (isTouchingGameTrigger(entity.cell, entity.cellsCollW, entity.cellsCollH)) {
        setAffectedByMoveToAreaTrigger(entityID);
        targeted[entityID] = STATE_UNIT_TRIGGERED;
      }
    } else if (alreadyTargetedOrCompleted && state == STATE_UNIT_TRIGGERED) {
      if (smallRegionOfInfluence.isTouching(entity.cell, entity.cellsCollW, entity.cellsCollH)) {
        setCompletedMoveToAreaTrigger(entityID);
        targeted[entityID] = STATE_UNIT_COMPLETED;
      }
    }
  }

  private void setAffectedByMoveToAreaTrigger(int entityID) {
    Singleton<MessageDispatcher>.Instance.DispatchMsg(0d, 0, entityID, MessageType.Msg_AffectedByMoveToAreaTrigger, this, true, true);
  }

  private void setCompletedMoveToAreaTrigger(int entityID) {
    Singleton<MessageDispatcher>.Instance.DispatchMsg(0d, 0, entityID, MessageType.Msg_TriggerEffectCompleted, this, true, true);
  }

  public int getRadius() {
    return 0;
  }

  /// <summary>
  /// Dropping a triggered but unfinished entry lets the outer-circle message be sent again;
  /// completed entries stay.
  /// </summary>
  public override void triggerAgain(int entityID) {
    byte state;
    if (targeted.TryGetValue(entityID, out state)) {
      if (state != STATE_UNIT_COMPLETED) {
        targeted.Remove(entityID);
      }
    }
  }
}

/*
 * Owns every trigger in a battle and runs them once per frame. register files each trigger into
 * one or more lists by team and entity kind, and always into allTriggers. update offers the active
 * triggers in each list the matching live entities, then advances every trigger and removes the
 * ones flagged for removal. A defender trigger for units and buildings sits in both defender
 * lists, so it is offered both kinds.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameTriggerSystem {
  #region variables
  /// <summary>
  /// Master list used for updating, rendering, clearing and removal; the other lists hold subsets
  /// of it.
  /// </summary>
  private List<GameTrigger> allTriggers;

  private List<GameTrigger> triggersAffectUnitDefenderTeam;
  private List<GameTrigger> triggersAffectUnitAttackerTeam;
  private List<GameTrigger> triggersAffectBuildingDefenderTeam;
  private List<GameTrigger> triggersAffectDeadCharacters;
  private List<GameTrigger> triggersAffectNone;
  #endregion

  public GameTriggerSystem() {
    allTriggers = new List<GameTrigger>();
    triggersAffectUnitDefenderTeam = new List<GameTrigger>();
    triggersAffectUnitAttackerTeam = new List<GameTrigger>();
    triggersAffectBuildingDefenderTeam = new List<GameTrigger>();
    triggersAffectNone = new List<GameTrigger>();
    triggersAffectDeadCharacters = new List<GameTrigger> ();
  }

  public void update(IList<Unit> defenderUnits, 
                     IList<Building> defenderBuildings, 
                     IList<Unit> attackUnits, 
                     IList<DeadCharacter> deadCharacters,
                     float dt) {
    // The entity passes run before updateTriggers. A trigger that expires during this frame's
    // updateTriggers is therefore inactive for the next frame's passes and is destroyed in the
    // next frame's updateTriggers.
    tryGameTriggers(defenderUnits, triggersAffectUnitDefenderTeam);
    tryGameTriggers(defenderBuildings, triggersAffectBuildingDefenderTeam);
    tryGameTriggers(attackUnits, triggersAffectUnitAttackerTeam);
    tryGameTriggers (deadCharacters, triggersAffectDeadCharacters);
    tryGameTriggers(triggersAffectNone);
    updateTriggers(dt);
  }

  private void updateTriggers(float dt) {
    int i = allTriggers.Count;
    GameTrigger trigger;
    // Walks backwards so that RemoveAt(i) shifts only entries already visited.
    while (i-- > 0) {
      trigger = allTriggers[i];
      if (trigger.isToBeRemoved()) {
        // Unregisters the trigger from the entity manager and from every filtered list before its
        // GameObject is destroyed.
        Singleton<EntityManager>.Instance.removeEntity (trigger);
        removeTriggerFromOtherLists (trigger);
        allTriggers.RemoveAt(i);
        MonoBehaviour.Destroy (trigger.gameObject);
      } else {
        trigger.update(dt);
      }
    }
  }
  
  /// <summary>
  /// The checks are independent rather than else-if. A defender UnitAndBuilding trigger joins two
  /// lists, an Attacker trigger joins the attacker unit list whatever its affectEntities, and a
  /// DeadUnit trigger joins only when its team is AttackerAndDefender.
  /// </summary>
  public void register(GameTrigger trigger) {
    if (trigger.affectTeam == AffectToTeam.Defender &&
        (trigger.affectEntities == AffectToEntities.Building || trigger.affectEntities == AffectToEntities.UnitAndBuilding)) {
      triggersAffectBuildingDefenderTeam.Add(trigger);  
    }
    if (trigger.affectTeam == AffectToTeam.Defender && 
        (trigger.affectEntities == AffectToEntities.Unit || trigger.affectEntities == AffectToEntities.UnitAndBuilding)) {
      triggersAffectUnitDefenderTeam.Add(trigger);  
    }
    if (trigger.affectTeam == AffectToTeam.Attacker) {
      triggersAffectUnitAttackerTeam.Add(trigger);
    }
    if (trigger.affectTeam == AffectToTeam.AttackerAndDefender && 
        trigger.affectEntities == AffectToEntities.DeadUnit) {
      this.triggersAffectDeadCharacters.Add (trigger);
    }
    if (trigger.affectTeam == global::AffectToTeam.None) {
      triggersAffectNone.Add(trigger);
    }
    allTriggers.Add(trigger);
  }

  /// <summary>
  /// Each list drops the trigger under its own condition; List.Remove returns false and changes
  /// nothing when the trigger is absent.
  /// </summary>
  private void removeTriggerFromOtherLists(GameTrigger trigger) {
    if (trigger.affectTeam == AffectToTeam.Defender &&
        (trigger.affectEntities == AffectToEntities.UnitAndBuilding || trigger.affectEntities == AffectToEntities.Building)) {
      triggersAffectBuildingDefenderTeam.Remove(trigger);  
    }
    if (trigger.affectTeam == AffectToTeam.Attacker && 
        (trigger.affectEntities == AffectToEntities.UnitAndBuilding || trigger.affectEntities == AffectToEntities.Unit)) {
      triggersAffectUnitAttackerTeam.Remove(trigger);
    }
    if (trigger.affectTeam == AffectToTeam.Defender && 
        (trigger.affectEntities == AffectToEntities.Unit || trigger.affectEntities == AffectToEntities.UnitAndBuilding)) {
      triggersAffectUnitDefenderTeam.Remove(trigger);
    }
    if (trigger.affectTeam == AffectToTeam.AttackerAndDefender && 
        trigger.affectEntities == AffectToEntities.DeadUnit) {
      this.triggersAffectDeadCharacters.Remove (trigger);
    }
    if (trigger.affectTeam == global::AffectToTeam.None) {
      triggersAffectNone.Remove(trigger);
    }
  }
  
  /// <summary>
  /// For each active trigger, offers every unit that is not spawning, dead or reviving and whose
  /// isReadyForGameTriggerUpdate accepts the trigger's ID, shared flag, TID and targetPerSec.
  /// </summary>
  private void tryGameTriggers(IList<Unit> units, IList<GameTrigger> triggers) {
    GameTrigger trigger;
    Unit unit;
    for(int i = 0; i < triggers.Count; i++) {
      trigger = triggers[i];
      if (trigger.isActive()) {
        for(int j = 0; j < units.Count; j++) {
          unit = units[j];
          if (!unit.isSpawning() && !unit.isDead() && !unit.isReviving() &&
              unit.isReadyForGameTriggerUpdate(trigger.getID(), trigger.shared, trigger.TID, trigger.targetPerSec)) {
            trigger.tryTrigger(unit);
          }
        }
      }
    }
  }

  /// <summary>
  /// Triggers that target no team get tryTrigger(null) every frame with no isActive check, so their
  /// tryTrigger must accept null.
  /// </summary>
  private void tryGameTriggers(IList<GameTrigger> triggers) {
    for(int i = 0; i < triggers.Count; i++) {
      triggers[i].tryTrigger(null);
    }
  }

  /// <summary>
  /// Follows the same pattern as the unit pass, with isAlive as the only state filter.
  /// </summary>
  private void tryGameTriggers(IList<Building> buildings, IList<GameTrigger> triggers) {
    GameTrigger trigger;
    Building building;
    for(int i = 0; i < triggers.Count; i++) {
      trigger = triggers[i];
      if (trigger.isActive()) {
        for(int j = 0; j < buildings.Count; j++) {
          building = buildings[j];
          if (building.isAlive() && building.isReadyForGameTriggerUpdate(trigger.getID(), trigger.shared, trigger.TID, trigger.targetPerSec)) {
            trigger.tryTrigger(building);
          }
        }
      }
    }
  }

  /// <summary>
  /// Follows the same pattern for dead characters, filtered by their isAlive and readiness checks.
  /// </summary>
  private void tryGameTriggers (IList<DeadCharacter> deadCharacters, IList<GameTrigger> triggers) {
    GameTrigger trigger;
    DeadCharacter dead;
    for(int i = 0; i < triggers.Count; i++) {
      trigger = triggers[i];
      if (trigger.isActive()) {
        for(int j = 0; j < deadCharacters.Count; j++) {
          dead = deadCharacters[j];
          if (dead.isAlive() && dead.isReadyForGameTriggerUpdate(trigger.getID(), trigger.shared, trigger.TID, trigger.targetPerSec)) {
            trigger.tryTrigger(deadCharacters [j]);
          }
        }
      }
    }
  }

  /// <summary>
  /// Destroys the GameObject of each trigger, then empties all six lists.
  /// </summary>
  public void clear(){
    for (int i = 0; i < allTriggers.Count; i++) {
      MonoBehaviour.Destroy (allTriggers [i].gameObject);
      
    }
    allTriggers.Clear();
    triggersAffectUnitDefenderTeam.Clear();
    triggersAffectBuildingDefenderTeam.Clear();
    triggersAffectUnitAttackerTeam.Clear();
    triggersAffectDeadCharacters.Clear();
    triggersAffectNone.Clear();
  }

  public void render() {
    for (int i = 0; i < allTriggers.Count; i++) {
      allTriggers[i].render();
    }
  }
    
  /// <summary>
  /// Returns the live defender-unit list itself, not a copy and not allTriggers, so changes the
  /// caller makes affect the next update.
  /// </summary>
  public List<GameTrigger> getGameTriggers() {
    return triggersAffectUnitDefenderTeam;
  }
}

/*
 * Base class for area triggers that are also battle-map entities. GameTriggerSystem reads the
 * public filter fields (affectTeam, affectEntities, shared, TID, targetPerSec) to sort triggers
 * into lists and to offer them entities each frame. A subclass picks a region with an add*Region
 * method, tests entities in tryTrigger and raises OnTrigger through onTrigger.
 * setToBeRemovedFromGame ends a trigger's life, and the system destroys the trigger afterwards.
 */
using System;
using UnityEngine;



public delegate void TryGameTrigger(BattleMapGameEntity entity);
public delegate void RemoveTrigger();

public abstract class GameTrigger : BattleMapGameEntity {
  /// <summary>
  /// Groups every setting a trigger needs in one value: its filters, its timing and its region
  /// geometry with its Shape.
  /// </summary>
  public struct TriggerProfile {
    public AffectToTeam affectTeam;
    public AffectToEntities affectEntities;
    public bool shared;
    public TID TID;
    public float targetPerSec;
    public float startDelay;
    public float durationActive;

    public int tileRange;
    public Point entityLowerLeft;
    public int entityWidth;
    public int entityHeight;
    public Vector2 dir;
    public float angleD;
    public GameTriggerRegion.Shape shape;

    public TriggerProfile(AffectToTeam affectTeam, AffectToEntities affectEntities, bool shared, TID TID, 
                          float targetPerSec, float startDelay, float durationActive,
                          int tileRange, Point entityLowerLeft, int entityWidth, int entityHeight, 
                          Vector2 dir, float angleD, GameTriggerRegion.Shape shape) {
      this.affectTeam = affectTeam;
      this.affectEntities = affectEntities;
      this.shared = shared;
      this.TID = TID;
      this.targetPerSec = targetPerSec;
      this.startDelay = startDelay;
      this.durationActive = durationActive;

      this.tileRange = tileRange;
      this.entityLowerLeft = entityLowerLeft;
      this.entityWidth = entityWidth;
      this.entityHeight = entityHeight;
      this.dir = dir;
      this.angleD = angleD;
      this.shape = shape;
    }
  }

  public event TryGameTrigger OnTrigger;
  public event RemoveTrigger OnRemoveTrigger;

  /// <summary>
  /// Stays null until an add*Region call. Each such call replaces the previous region, and while
  /// there is none every touch test returns false.
  /// </summary>
  protected GameTriggerRegion regionOfInfluence = null;
  /// <summary>
  /// GameTriggerSystem.updateTriggers reads this and removes and destroys the trigger once it is
  /// true.
  /// </summary>
  protected bool removeFromGame = false;
  protected bool active = false;

  public AffectToTeam affectTeam;
  public AffectToEntities affectEntities;
  public bool shared;
  public TID TID;
  public float targetPerSec;
  public Action triggerBehaviour;

  public abstract void tryTrigger(BattleMapGameEntity entity);
  public abstract void update(float dt);

  protected GameTrigger() : base() { }

  /// <summary>
  /// Takes the next ID from AdminID.getNextValidID before copying the filter fields, so each init
  /// gives the entity a new ID.
  /// </summary>
  public virtual bool init(BattleMap world, AffectToTeam affectTeam, AffectToEntities affectEntities, bool shared, TID TID, float targetPerSec, Point centerCell) {
    this.init(AdminID.getNextValidID(), world);
    this.centerCell = centerCell;
    this.affectTeam = affectTeam;
    this.affectEntities = affectEntities;
    this.shared = shared;
    this.TID = TID;
    this.targetPerSec = targetPerSec;
    // LimitedLifeTimeTrigger.init replaces this with a check on startDelay.
    this.active = true;//be careful
    return true;
  }
    
  public TID getTID() {
    return TID;
  }
  
  /// <summary>
  /// Handlers run before both events are cleared, so a second call raises nothing.
  /// </summary>
  public void setToBeRemovedFromGame() {
    active = false;
    removeFromGame = true;
    if (OnRemoveTrigger != null) {
      OnRemoveTrigger();
    }
    OnRemoveTrigger = null;//assign null not problem cause trigger is being destroyed
    OnTrigger = null;
  }

  public void setInactive() {
    active = false;
  }
  
  public void setActive() {
    active = true;
  }

  //Entities specific handle
  public virtual void tryTrigger(Building entity) { }

  #region Decoupled region of influence
  public bool isToBeRemoved() {
    return removeFromGame;
  }

  public bool isActive() {
    return active;
  }
  
  public void addCircularTileRegion(Point eLowerLeft, int eWidth, int eHeight, int tileRange) {
    regionOfInfluence = new GameTriggerRegionTileCircle(eLowerLeft, eWidth, eHeight, tileRange);
  }

  public void addConeTileRegion(Point eLowerLeft, int eWidth, int eHeight, int tileRange, Vector2 dir, float angleD) {
    regionOfInfluence = new TriggerRegionTileCone(eLowerLeft, eWidth, eHeight, tileRange, dir, angleD);
  }

  /// <summary>
  /// Grows the entity footprint by tileRange. The corner moves out by tileRange and each side grows
  /// by 2*tileRange-1, so a 2x2 entity at (10,10) with range 1 gives a 3x3 rectangle at (9,9).
  /// </summary>
  public void addRectTileRegion(Point entityLowerLeft, int eWidth, int eHeight, int tileRange) {
    entityLowerLeft.x -= tileRange;
    entityLowerLeft.y -= tileRange;
    int width = eWidth + 2*tileRange - 1;
    int height = eHeight + 2*tileRange - 1;
    regionOfInfluence = new GameTriggerRegionTileRectangle(entityLowerLeft, width, height);
  }

  public bool isTouchingGameTrigger(Point entityCell, int cellsWith, int cellsHeight) {
    if (regionOfInfluence != null) {
      return regionOfInfluence.isTouching(entityCell, cellsWith, cellsHeight);
    }
    return false;
  }
	
  public bool isTouchingGameTrigger(Vector2 EntityPos, float EntityRadius) {
    if (regionOfInfluence != null) {
      return regionOfInfluence.isTouching(EntityPos, EntityRadius);
    }
    return false;
  }

  public override void render() {
    if (regionOfInfluence != null) {
      regionOfInfluence.render();
    }
  }
  #endregion
 
  /// <summary>
  /// An entity qualifies while the trigger is active and the entity's collision footprint touches
  /// the region; the footprint is its cell, cellsCollW wide and cellsCollH high.
  /// </summary>
  public virtual bool isValidTriggerForEntity(BattleMapGameEntity entity) {
    return isActive() &&
      isTouchingGameTrigger(entity.cell, entity.cellsCollW, entity.cellsCollH);
  }
  public virtual void triggerAgain(int entityID) { Debug.LogWarning("Override GameTrigger::TriggerAgain()"); }

  /// <summary>
  /// The null check is needed because the event has no handlers before anyone subscribes and none
  /// after setToBeRemovedFromGame.
  /// </summary>
  protected void onTrigger(BattleMapGameEntity entity) {
    if (OnTrigger != null) {
      OnTrigger(entity);
    }
  }
}

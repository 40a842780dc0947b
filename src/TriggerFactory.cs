/*
 * Creates timed game triggers for a battle map from one prefab, loaded in the constructor. Both
 * public overloads compute the center cell, delegate to the private builder, and then attach a
 * tile region whose shape is picked from the request. The builder instantiates the prefab, adds a
 * LimitedLifeTimeTrigger, and parents it under the container.
 */
using UnityEngine;

public class TriggerFactory
{

    private GameObject triggerRef;
    private BattleMap world;
    private Transform triggerContainer;

    public TriggerFactory(BattleMap world, Transform container)
    {
        this.world = world;
        this.triggerContainer = container;
        triggerRef = Resources.Load<GameObject>("items/triggers/Trigger");
    }

    /// <summary>
    /// Every trigger made here is a LimitedLifeTimeTrigger initialized with team and entity
    /// filters, rate, start delay, active duration and the center cell.
    /// </summary>
    private GameTrigger createGameTrigger(AffectToTeam affectTeam, AffectToEntities affectEntities, bool shared, TID TID, float targetPerSec, float startDelay, float durationActive, Point centerCell)
    {
        LimitedLifeTimeTrigger trigger = createObjectAndAddComponent<LimitedLifeTimeTrigger>("Trigger");
        trigger.init(world, affectTeam, affectEntities, shared, TID, targetPerSec, centerCell, startDelay, durationActive);
        return trigger;
    }

	public GameTrigger createGameTrigger(GameTrigger.TriggerProfile triggeProf)
	{
		// The center uses integer halves of the footprint, e.g. lower-left (10,4) with width 3 and
		// height 2 gives (11,5); a 1×1 entity is centered on its own cell.
		GameTrigger trigger = createGameTrigger (triggeProf.affectTeam, triggeProf.affectEntities, triggeProf.shared, triggeProf.TID, triggeProf.targetPerSec, triggeProf.startDelay, triggeProf.durationActive, triggeProf.entityLowerLeft + new Point (triggeProf.entityWidth / 2,  triggeProf.entityHeight / 2));		
		// Circular, Cone and Rect each add one region; any other shape leaves the trigger without
		// a region.
		switch (triggeProf.shape)
		{
		case GameTriggerRegion.Shape.Circular:
			trigger.addCircularTileRegion (triggeProf.entityLowerLeft, triggeProf.entityWidth, triggeProf.entityHeight, triggeProf.tileRange);
			break;
		case GameTriggerRegion.Shape.Cone:
			trigger.addConeTileRegion (triggeProf.entityLowerLeft, triggeProf.entityWidth, triggeProf.entityHeight, triggeProf.tileRange, triggeProf.dir, triggeProf.angleD);
			break;
		case GameTriggerRegion.Shape.Rect:
			trigger.addRectTileRegion (triggeProf.entityLowerLeft, triggeProf.entityWidth, triggeProf.entityHeight,  triggeProf.tileRange);
			break;		
		}
		return trigger;
	}

	/// <summary>
	/// Defaults describe a 1×1 circular area around entityLowerLeft.
	/// </summary>
	public GameTrigger createGameTrigger(AffectToTeam affectTeam, AffectToEntities affectEntities, bool shared, TID TID, float targetPerSec, float startDelay, float durationActive, int tileRange, Point entityLowerLeft, int entityWidth = 1, int entityHeight = 1, GameTriggerRegion.Shape shape = GameTriggerRegion.Shape.Circular)
    {
        GameTrigger trigger = createGameTrigger(affectTeam, affectEntities, shared, TID, targetPerSec, startDelay, durationActive, entityLowerLeft + new Point(entityWidth / 2, entityHeight / 2));
        // Only Circular and Rect add a region in this overload; Cone or any other shape leaves the
        // trigger without a region.
        switch (shape)
        {
            case GameTriggerRegion.Shape.Circular:
                trigger.addCircularTileRegion(entityLowerLeft, entityWidth, entityHeight, tileRange);
                break;
            case GameTriggerRegion.Shape.Rect:
                trigger.addRectTileRegion(entityLowerLeft, entityWidth, entityHeight, tileRange);
                break;
        }
        return trigger;
    }

    /// <summary>
    /// T is added on top of the prefab's own components, and the copy is renamed and parented under
    /// the trigger container.
    /// </summary>
    private T createObjectAndAddComponent<T>(string name) where T:MonoBehaviour{
        GameObject triggerGO = Object.Instantiate(triggerRef) as GameObject;
        triggerGO.name = name;
        T Comp = triggerGO.AddComponent<T>();
        triggerGO.transform.SetParent(triggerContainer);
        return Comp;
    }    

}

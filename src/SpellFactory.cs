/*
 * Builds battle-map spells around a centre cell. Each TID case may create a circular game trigger
 * through the map's trigger factory and may start the pre-deploy effect at the cell's world
 * position. It then instantiates the Spell prefab with the matching Spell subclass attached and
 * initialises it. Some cases add a range circle, a blink or transparency behavior, and a
 * range-circle sprite. A TID with no matching case returns null.
 */
using UnityEngine;

public class SpellFactory
{
	private GameObject spellRef;
	private BattleMap world;
	private Transform spellContainer;

	public SpellFactory(BattleMap world, Transform container)
	{
		this.world = world;
		spellRef = Resources.Load<GameObject>("items/spells/Spell");
		spellContainer = container;
	}

	// Factory method
	public Spell createSpell(SpellModel spellModel, Point centerCell, bool AoERect = false, Building target = null, int lowerX = 0, int lowerY = 0, int width = 0, int height = 0, int range = 0, int entityWidth = 0, int damage = 0)
	{
		// This world position anchors the pre-deploy effects and most range circles.
		Vector2 world_position = GridExtensions.gridSpaceToWorldSpace(centerCell, Constants.BATTLE_MAP_GRID_SPACE);

		Spell spell = null;
		GameTrigger triggerInfo = null;
		Effect visualEffect = null;

        switch(spellModel.TID)
        {
            case TID.TID_SPELL_UNDETECTABLE_BUILDING:
            {
                // Each trigger uses the model's team, targets, timing and radius, centred on the
                // cell with a 1 by 1 size and a circular shape.
                triggerInfo = world.map.getTriggerFactory().createGameTrigger(spellModel.AffectTeam,
                    spellModel.AffectEntities, spellModel.Shared, spellModel.TID, spellModel.TriggerTargetPerSec, 
                    spellModel.StartDelay, spellModel.DurationActive, spellModel.Radius, centerCell, 
                    1, 1, GameTriggerRegion.Shape.Circular);

                spell = createObjectAndAddComponent<UndetectectableBuildingSpell>(spellModel.Name);
                spell.init(world, spellModel, centerCell, null, triggerInfo, null);
                addAndSetRange(spell.transform, world_position, spellModel);
                // Blink is added after the range child exists.
                spell.addBlinkBehavior();
                break;
            }
            case TID.TID_SPELL_EARTH_QUAKE:
            case TID.TID_SPELL_HEAL:
            {
                triggerInfo = world.map.getTriggerFactory().createGameTrigger(spellModel.AffectTeam,
                    spellModel.AffectEntities, spellModel.Shared, spellModel.TID, spellModel.TriggerTargetPerSec, 
                    spellModel.StartDelay, spellModel.DurationActive, spellModel.Radius, centerCell, 
                    1, 1, GameTriggerRegion.Shape.Circular);
                
                visualEffect = world.addEffectAndPlay(spellModel.PreDeployEffect, spellModel.DebugVisualEffectTime, world_position.x, world_position.y, spellModel.Radius, 0f);
                
                spell = createObjectAndAddComponent<AreaOfEffectSpell>(spellModel.Name);
                spell.init(world, spellModel, centerCell, null, triggerInfo, visualEffect);
                break;
            }
            case TID.TID_SPELL_UNIT_SPAWNER:
            // The spawner cases create no trigger, so init receives null for it.
            case TID.TID_SPELL_SUMMON_DOGS:
            case TID.TID_SPELL_DEMON_GATE:
            {
                visualEffect = world.addEffectAndPlay(spellModel.PreDeployEffect, spellModel.DebugVisualEffectTime, world_position.x, world_position.y, spellModel.Radius, 0f);
                
                spell = createObjectAndAddComponent<UnitSpawnerSpell>(spellModel.Name);
                spell.init(world, spellModel, centerCell, null, null, visualEffect);
                // addAndSetRange returns the controller, so the circle can be recoloured in the
                // same statement.
                addAndSetRange(spell.transform, world_position, spellModel).setColor(Color.yellow);
                spell.addTransparentBehavior(1.0f);
                break;
            }
            case TID.TID_SPELL_FREEZE:
            case TID.TID_SPELL_SLEEP:
            {
                triggerInfo = world.map.getTriggerFactory().createGameTrigger(spellModel.AffectTeam,
                    spellModel.AffectEntities, spellModel.Shared, spellModel.TID, spellModel.TriggerTargetPerSec, 
                    spellModel.StartDelay, spellModel.DurationActive, spellModel.Radius, centerCell, 
                    1, 1, GameTriggerRegion.Shape.Circular);
                
                visualEffect = world.addEffectAndPlay(spellModel.PreDeployEffect, spellModel.DebugVisualEffectTime, world_position.x, world_position.y, spellModel.Radius, 0f);
                
                spell = createObjectAndAddComponent<SleepSpell>(spellModel.Name);
                spell.init(world, spellModel, centerCell, null, triggerInfo, visualEffect);
                break;
            }
            // Unit transform gets only the effect and its component, with no trigger and no range
            // circle.
            case TID.TID_SPELL_UNIT_TRANSFORM:
            {
                visualEffect = world.addEffectAndPlay(spellModel.PreDeployEffect, spellModel.DebugVisualEffectTime, world_position.x, world_position.y, spellModel.Radius, 0f);
                
                spell = createObjectAndAddComponent<UnitTransformSpell>(spellModel.Name);
                spell.init(world, spellModel, centerCell, null, null, visualEffect);
                break;
            }
            case TID.TID_SPELL_EMPOWER:
            {
                triggerInfo = world.map.getTriggerFactory().createGameTrigger(spellModel.AffectTeam,
                    spellModel.AffectEntities, spellModel.Shared, spellModel.TID, spellModel.TriggerTargetPerSec, 
                    spellModel.StartDelay, spellModel.DurationActive, spellModel.Radius, centerCell, 
                    1, 1, GameTriggerRegion.Shape.Circular);
                
                visualEffect = world.addEffectAndPlay(spellModel.PreDeployEffect, spellModel.DebugVisualEffectTime, world_position.x, world_position.y, spellModel.Radius, 0f);
                
                spell = createObjectAndAddComponent<RageSpell>(spellModel.Name);
                spell.init(world, spellModel, centerCell, null, triggerInfo, visualEffect);
                break;
            }
            case TID.TID_SPELL_RESURRECTION:
            {
                triggerInfo = world.map.getTriggerFactory().createGameTrigger(spellModel.AffectTeam,
                    spellModel.AffectEntities, spellModel.Shared, spellModel.TID, spellModel.TriggerTargetPerSec, 
                    spellModel.StartDelay, spellModel.DurationActive, spellModel.Radius, centerCell, 
                    1, 1, GameTriggerRegion.Shape.Circular);
                
                visualEffect = world.addEffectAndPlay(spellModel.PreDeployEffect, spellModel.DebugVisualEffectTime, world_position.x, world_position.y, spellModel.Radius, 0f);
                
                spell = createObjectAndAddComponent<ReviveSpell>(spellModel.Name);
                spell.init(world, spellModel, centerCell, null, triggerInfo, visualEffect);
                addAndSetRange(spell.transform, world_position, spellModel).setColor(Color.yellow);
                spell.addTransparentBehavior(1.0f);
                break;
            }
			// Needs a non-null target. The trigger is centred on target.centerCell and the range
			// circle on target.getCenter(), while the pre-deploy effect still plays at the centre
			// cell's world position.
			case TID.TID_SPELL_ATTACK_BUILDING:
            {
                triggerInfo = world.map.getTriggerFactory().createGameTrigger(spellModel.AffectTeam,
                    spellModel.AffectEntities, spellModel.Shared, spellModel.TID, spellModel.TriggerTargetPerSec, 
                    spellModel.StartDelay, spellModel.DurationActive, spellModel.Radius, target.centerCell, 
                    1, 1, GameTriggerRegion.Shape.Circular);
                
                visualEffect = world.addEffectAndPlay(spellModel.PreDeployEffect, spellModel.DebugVisualEffectTime, world_position.x, world_position.y, spellModel.Radius, 0f);
                
                spell = createObjectAndAddComponent<AttackBuildingSpell>(spellModel.Name);
                spell.init(world, spellModel, centerCell, target, triggerInfo, visualEffect);
                addAndSetRange(spell.transform, target.getCenter(), spellModel).setColor(new Color(0.7f, 0.5f, 0.8f, 0.3f));                
                spell.addBlinkBehavior();
				// The spell's own "Sprite" child is given the range-circle image after the range
				// object is added.
				setSprite(spell.transform, spellModel);
                break;
            }
			case TID.TID_SPELL_MOVE_TO_AREA:
            {
                triggerInfo = world.map.getTriggerFactory().createGameTrigger(spellModel.AffectTeam,
                    spellModel.AffectEntities, spellModel.Shared, spellModel.TID, spellModel.TriggerTargetPerSec, 
                    spellModel.StartDelay, spellModel.DurationActive, spellModel.Radius, centerCell, 
                    1, 1, GameTriggerRegion.Shape.Circular);

                spell = createObjectAndAddComponent<MoveToAreaSpell>(spellModel.Name);
                spell.init(world, spellModel, centerCell, null, triggerInfo, null);
                addAndSetRange(spell.transform, world_position, spellModel).setColor(new Color(0.7f, 0.5f, 0.8f, 0.3f));
				setSprite(spell.transform, spellModel);
                spell.addBlinkBehavior();
                break;
            }
       }
            
       return spell;
	}

	/// <summary>
	/// Every call instantiates a fresh copy of the Spell prefab, names it after the model, adds the
	/// requested component and parents it under the spell container.
	/// </summary>
	private T createObjectAndAddComponent<T>(string name) where T : MonoBehaviour
	{
		GameObject spellStructureGameObject = GameObject.Instantiate(spellRef) as GameObject;
		spellStructureGameObject.name = name;
		T comp = spellStructureGameObject.AddComponent< T >();		
		spellStructureGameObject.transform.SetParent(spellContainer);

		return comp;
	}

	/// <summary>
	/// Loads the range-circle sprite into the "Sprite" child found under the transform and returns
	/// that renderer.
	/// </summary>
	private SpriteRenderer setSprite(Transform transf, SpellModel info)
	{
		SpriteRenderer rend = transf.Search<SpriteRenderer>("Sprite");
		Sprite sprite = Resources.Load<Sprite>("items/triggers/range_circle");

		rend.sprite = sprite;
		return rend;
	}

	/// <summary>
	/// Instantiates a new Range object on each call, positions it at the given centre and parents
	/// it to the spell. It is set up with the model's radius and minimum radius, sorting order 11,
	/// and shown. Callers that skip setColor keep the prefab's default colour.
	/// </summary>
	private RangeController addAndSetRange(Transform transf, Vector2 center, SpellModel spellModel)
	{
		GameObject rangeRef = Resources.Load<GameObject>("items/complements/attackrange/Range");
		GameObject rangeGameObj = GameObject.Instantiate(rangeRef) as GameObject;
		rangeGameObj.name = "Range";

		CSTransform.setPosition(rangeGameObj.transform, center);
		rangeGameObj.transform.parent = transf;

		RangeController rangeController = rangeGameObj.GetComponent<RangeController>();
		rangeController.init(1, 1, spellModel.Radius, spellModel.MinRadius);
		rangeController.setSorteringOrder(11);
		rangeController.show(true);
		return rangeController;
	}
}

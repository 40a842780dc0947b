/*
 * Represents a defeated unit left on the battle map as a one-cell entity that can be turned back
 * into live units. init registers it, places it, sets its sprite and marks it alive. handleMessage
 * accepts two revive messages, and both go through revive. revive takes the corpse off the map,
 * spawns the replacements on its cell, then sends hit-point and delayed-revive messages to each
 * new unit.
 */
using UnityEngine;

public class DeadCharacter : BattleMapGameEntity
{
	/// <summary>
	/// Unit kind this corpse came from; the spell revive recreates exactly this model.
	/// </summary>
	private UnitModel unitModel;
	/// <summary>
	/// Supplies the sprite export names and is what getCommonModel reports.
	/// </summary>
	private DeadCharacterModel deadCharacterModel;
	private Utils.Orientation or;
	
	public bool init (DeadCharacterModel deadCharacterModel,
	                  UnitModel unitModel,
	                  BattleMap bm,
	                  Team team,
	                  Point cell, Utils.Orientation or,
	                  int id)
	{
		init(id, bm);
		
		// Register the entity
		Singleton<EntityManager>.Instance.registerEntity(this);
		
		this.deadCharacterModel = deadCharacterModel;
		this.unitModel = unitModel;
		this.team = team;
		
		this.or = or;
		
		setCell (cell);

		updatePosFromCell(Constants.BATTLE_MAP_GRID_SPACE);
		
		setSprite();

		// Trigger setup is told whether this corpse belongs to the defending team.
		initTriggers (this.team.action == TeamAction.defender, false);

		// The 1x1 footprint is set before point states are generated from this entity, and
		// getCenterCell and getCenter rely on it.
		this.width = this.height = this.cellsCollW = this.cellsCollH = 1;
		
		battleMap.getTPS().generateUnitPointStates(this);

		this.setAlive ();

		return true;
	}
	
	public void setSprite() {
		SpriteInfo info =
			SpriteCache<GarnoVikSpriteCache>.Instance.spriteInfo (deadCharacterModel.ExportNameBase);
		
		Sprite spriteFrame =
			SpriteCache<GarnoVikSpriteCache>.Instance.spriteFrameByName (deadCharacterModel.ExportName, info.fileName);
		
		SpriteRenderer sr = GetComponent<SpriteRenderer>();
		sr.sprite = spriteFrame;
		
		Utils.setOrientation (ref or, sr.transform);
		
		// Subtracting 10 from the order computed for the cell puts the corpse behind sprites drawn
		// at that cell's order.
		sr.sortingOrder = TileUtils.calculateLayerSortingOrder(cell, Constants.BATTLE_MAP_GRID_SPACE.numCols) - 10;
	}
	
	/// <summary>
	/// Returns true only for the two revive messages; every other message is reported as unhandled.
	/// </summary>
	public override bool handleMessage(Telegram msg) {
		switch (msg.msg) {
			case MessageType.Msg_ReviveTo:
				Unit unit = (Unit) msg.extraInfo;
				UnitModel unitModel = unit.unitModel;
				int count = unitModel.ReviveCount;
				UnitModel reUnitModel = BaseModel<UnitModel>.FindByName(unitModel.ReviveUnit, unitModel.ReviveUnitLevel);
				Team team = unit.getTeam();
				// Only an attacking unit spawns through its house building; defenders pass null
				// and take the direct spawn path in revive.
				HouseBuilding building = team.action == TeamAction.attacker ? (HouseBuilding) unit.getBuildingAssociated() : null;
				// Passing 100 skips the damage step and 0 seconds skips the delayed revive, so
				// these units come back at full health at once.
				revive(reUnitModel, count, 100, 0f, team, building);
				battleMap.addEffectAndPlay (reUnitModel.DeployEffect, 0f, 0f, 0f, 0f, 0f);
				return true;

			case MessageType.Msg_Revive:
				SpellModel spellModel = (SpellModel) msg.extraInfo;
				// The spell always revives one unit of the corpse's own kind for the attacker
				// team, with health percentage and delay taken from the spell.
				revive(this.unitModel, 1, spellModel.ReviveHPPC, spellModel.ReviveSec, battleMap.getAttackerTeam(), null);
				return true;

			default:
				return false;
		}
	}

	private void revive(UnitModel unitModel, int count, int reviveHPPC, float reviveSec, Team team, HouseBuilding building) {
		// The corpse is disabled and removed from the map before any unit is spawned on its cell.
		setDisabled();
		battleMap.removeDeadCharacter (this);

		// Filled from the last index down because count is post-decremented: a count of 3 fills
		// slots 2, 1, then 0.
		Unit[] revivedUnits = new Unit [count];
		while (count-- > 0) {
			if (team.action == TeamAction.attacker && building != null) {
				// Both branches spawn on this corpse's cell; a revive without a house building (the
				// revive spell) spawns straight into the team, marked as made by the spell.
				revivedUnits[count] = building.createUnitAt (AdminID.getNextValidID(), unitModel, cell, -2);
			} else {
				revivedUnits[count] = battleMap.preSpawnUnitForBattle (unitModel, AdminID.getNextValidID(), team);
				revivedUnits[count].setCreatedFromSpell (true);
				revivedUnits[count].spawn (cell);
			}
		}

		if (reviveHPPC != 100) {
			count = revivedUnits.Length;
			while (count-- > 0) {
				int hp = revivedUnits[count].unitModel.Hitpoints;
				// Damage sent equals the missing share of base hitpoints: 250 HP at 40 percent
				// gives 250 - 100 = 150. A result of 0 or less sends no message.
				int boostedHP = hp - (int) (hp * reviveHPPC / 100f);
				if (boostedHP > 0) {
					Singleton<MessageDispatcher>.Instance.DispatchMsg (0d, 0, revivedUnits[count].getID(), MessageType.Msg_TakeHitPoints, boostedHP, true, true);
				}
			}
		}

		// A positive delay sends each new unit a start-revive message carrying the seconds.
		if (reviveSec > 0f) {
			count = revivedUnits.Length;
			while (count-- > 0) {
				Singleton<MessageDispatcher>.Instance.DispatchMsg (0d, 0, revivedUnits[count].getID(), MessageType.Msg_StartRevive, reviveSec, true, true);
			}
		}
	}

	public override Point getCenterCell() {
		return cell;
	}
	
	// center given its width and height
	public override Vector2 getCenter() {
		// For the 1x1 footprint this is position plus half of one cell's unit distance, minus the
		// fixed offset (0.1375, 0.081875).
		return position + TileUtils.convertCellInUnitDist(cellsCollH, cellsCollW) * 0.5f - new Vector2(0.275f, 0.16375f) * 0.5f;
	}
	
	public override ICommonModel getCommonModel() {
		return deadCharacterModel;
	}
}

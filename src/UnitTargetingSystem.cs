/*
 * Picks a target for one unit from its sensor memory. update scores each eligible unit in the
 * field of view and keeps the highest score. entityDetected lets a heard entity become the target,
 * or replace a building target with a non-building. isPreferedTarget caches the last building it
 * checked against the unit's preferred classes.
 */
using System.Collections.Generic;
using UnityEngine;

public class UnitTargetingSystem :
TargetingSystem {
	//finite states
	public enum DetectionResults {
		NO_CHANGE,
		CHANGED_ATTACKING_UNIT_TO_GO_TO_BUILDING,
		CHANGED_ATTACKING_BUILDING_TO_GO_TO_UNIT,
		CHANGED_GO_TO_UNIT_TO_GO_TO_BUILDING,
		CHANGED_GO_TO_BUILDING_TO_GO_TO_UNIT,
		TARGET_SELECTED
	}
	private Unit owner;

	UnitSensorMemory sensorMem;
	
	private bool targetedABuildingBefore = false;
	//caching for building targets
	private Building prefTargetCache;
	private bool isPrefTarget;

	public UnitTargetingSystem(Unit owner) {
		this.owner = owner;
		sensorMem = (UnitSensorMemory)owner.getSensorMem();
	}

	public override void update() {
		if (!active) {
			return;
		}
		int unitCount = owner.getSensorMem().getUnitsFieldOfViewCount();
		// A unit target is dropped and chosen again on every call, while a building target is kept
		// through update.
		if (!targetingABuilding) {
			target = null;
		}
		
		if (unitCount == 0) {
			return;
		}
		int dist = 0;

		IList<BattleMapGameEntity> unitsInFieldOfView = owner.getSensorMem().getUnitsInFieldOfView();

		bool isAnyUnitInMyFildOfViewReachable = sensorMem.isAnyUnitInMyFildOfViewReachable();
		
		float aggro;
		int unitHealth;
		float unitPrefDist;
		// The squared aggro range plus 20 scales the distance term; an aggro range of 5 gives 45.
		float aggroRangeSq = owner.unitModel.AggroRange * owner.unitModel.AggroRange + 20; //circular radius
		float maxAggro = 0;

		TID ownerTeamAction = owner.getTeamAction();
		bool doAttackSeeThroughWallCheck = (ownerTeamAction == TeamAction.attack) && (!owner.unitModel.CanSeeThroughWall);
		Grid hrchyNavGrid = null;
		Grid navGrid = null;
		Point myCellMappedToHrchy = new Point();
		bool isAttacking = false;
		bool isSameCellAsUnit = false;
		if (doAttackSeeThroughWallCheck) {
			myCellMappedToHrchy = owner.cell.gridSpaceToGridSpace(Constants.BATTLE_MAP_GRID_SPACE, Constants.BATTLE_MAP_HRCHY_GRID_SPACE);
			hrchyNavGrid = owner.battleMap.map.hrchyNavGrid;
			navGrid = owner.battleMap.map.navGrid;
			// When the owner's hierarchy cell is a wall node, rays are cast between real cells on
			// navGrid instead of on the hierarchy grid.
			isSameCellAsUnit = hrchyNavGrid.nodes[myCellMappedToHrchy.y, myCellMappedToHrchy.x] == (int)TID.TID_BUILDING_WALL;
		}
		
		for (int i = 0; i < unitCount; i++) {
			if (unitsInFieldOfView[i].isDead() ||
				unitsInFieldOfView[i].isSleeping() ||
				unitsInFieldOfView[i].isJumping() ||
				unitsInFieldOfView[i].isGettingPossessed() ||
				unitsInFieldOfView[i].isDisabled()) {
				continue;
			}
			// A true rayCast result, stored in isAttacking, drops this candidate; it stays false
			// when no check runs.
			if (doAttackSeeThroughWallCheck) {
				if (isSameCellAsUnit) {
					isAttacking = TileUtils.rayCast(navGrid, owner.cell, unitsInFieldOfView[i].cell, TID.TID_BUILDING_WALL);
				} else {
					Point otherCellMappedToHrchy = unitsInFieldOfView[i].cell.gridSpaceToGridSpace(Constants.BATTLE_MAP_GRID_SPACE, Constants.BATTLE_MAP_HRCHY_GRID_SPACE);
					isAttacking = TileUtils.rayCast(hrchyNavGrid, myCellMappedToHrchy, otherCellMappedToHrchy, TID.TID_BUILDING_WALL);
				}
			}
			// Unreachable units are skipped only when at least one unit in view is reachable;
			// otherwise every remaining unit stays a candidate.
			if (isAttacking || (isAnyUnitInMyFildOfViewReachable && !sensorMem.isEntityReachable(unitsInFieldOfView[i]))) { 
				continue;
			}

			dist = owner.getCenterCell().distSq(unitsInFieldOfView[i].getCenterCell());
			aggro = 0;
			
			// Nearer units score higher: dist 9 with a scale of 45 gives (1 - 9/45) * 0.01 =
			// 0.008, and the term turns negative beyond the scale.
			unitPrefDist = (1f - dist/aggroRangeSq)*0.01f;
			// Zero approaches add 0.01, one adds about 0.0067, and three or more add nothing after
			// the clamp.
			float aprouchAggroMod = (1 - (sensorMem.getAprouchTimes(unitsInFieldOfView[i].getID()) / 3f)) * 0.01f;//contigency has less priority than normal rivals
			aprouchAggroMod = (aprouchAggroMod < 0f) ? 0f : aprouchAggroMod;//otherwise fieldmarshalls 's medic troops will target all contigency attackers
			bool isUnitCorpse = unitsInFieldOfView[i].getCommonModel().getTID() == TID.TID_GENERIC_CORPSE;
			// A corpse adds 0.1 on top of the 0.1 it gets from the other-team branch below.
			float isCorpseMod = (isUnitCorpse ? 1f : 0) * 0.1f;

			//make units heal the same ally (Very important stuff forces ai to help other units do better healing)
			if (!isUnitCorpse && ownerTeamAction == unitsInFieldOfView[i].getTeamAction()) {
				// Non-corpse units with the owner's team action are skipped if already healing and
				// otherwise score 0.2, against 0.1 for the rest.
				if (unitsInFieldOfView[i].isHealing()) {
					continue;			
				}
				aggro += 0.2f;
			}
			else {//Attack units in another time!
				aggro += 0.1f;
			}

			aggro += unitPrefDist + aprouchAggroMod * 1 + isCorpseMod;
			if (aggro >= maxAggro) {
				//greaterEqual in order for the unit near to the caravan to target it instead of other unit behind him
				setTarget(unitsInFieldOfView[i], false);
				maxAggro = aggro;
			}
		}
	}

	public override bool isTargetAttackable() {
		return target != null && target.state != BattleMapGameEntity.Status.disabled && owner.getSensorMem().isEntityAttacable(target);
	}

	public void setTargetUnreachable() {
		sensorMem.setEntityUnReachable(target);
	}

	public bool isTargetReachable() {
		return sensorMem.isEntityReachable(target);
	}

	/// <summary>
	/// Only building targets can be preferred. The last building checked and its result are cached,
	/// so a repeat call for the same target skips the model lookup; a cache miss casts target to
	/// Building and checks its BuildingClass.
	/// </summary>
	public override bool isPreferedTarget(ref int preferedTargetDamageMod) {
		bool targetIsPrefered = false;
		if (targetingABuilding) {
			if (prefTargetCache != null && prefTargetCache.getID() == target.getID()) {
				preferedTargetDamageMod = owner.unitModel.PreferedTargetDamageMod;
				targetIsPrefered = isPrefTarget;
			}
			else {
				prefTargetCache = (Building)target;
				targetIsPrefered = owner.unitModel.isPreferedTarget(prefTargetCache.buildingModel.BuildingClass);
				isPrefTarget = targetIsPrefered;
				if (targetIsPrefered) {
					preferedTargetDamageMod = owner.unitModel.PreferedTargetDamageMod;
				}
			}
		}
		return targetIsPrefered; //they don't count for their aggro contribution
	}

	public bool isAnyUnitTargetReachable() {
		return sensorMem.isAnyUnitReachable();
	}

	/// <summary>
	/// With no target, any detected entity becomes the target and TARGET_SELECTED is returned.
	/// Otherwise only a building target is replaced, and only by a non-building; the attacking and
	/// non-attacking branches differ only in the result they report.
	/// </summary>
	public DetectionResults entityDetected(BattleMapGameEntity entityDetected) {
		//by hearing
		if (!isTargetPresent()) {
			target = entityDetected;
			return DetectionResults.TARGET_SELECTED;
		}
		DetectionResults res = DetectionResults.NO_CHANGE;

		//1.determine new target type
		bool isBuildingDetected = entityDetected.getCommonModel().getTID().isAnyBuilding();
		if (isTargetPresent()) {
			//2... and current targeted entity type
			bool isCurrTargetABuilding = target.getCommonModel().getTID().isAnyBuilding();
			//3.. from those 2 determine the state (where we change from)
			if (owner.isAttacking()) {//tipo de estados...
				if (isCurrTargetABuilding) {
					if (!isBuildingDetected) {
						setTarget(entityDetected, false);
						res = DetectionResults.CHANGED_ATTACKING_BUILDING_TO_GO_TO_UNIT;
					}
				}
			}
			else { // !unit.isAttacking()
				if (isCurrTargetABuilding) {
					if (!isBuildingDetected) {
						setTarget(entityDetected, false);
						res = DetectionResults.CHANGED_GO_TO_BUILDING_TO_GO_TO_UNIT;
					}
				}
			}
		}
		return res;
	}

	/// <summary>
	/// Returns false and stores targetedNow until a true has been stored, then returns true from
	/// then on: calls with false, true and false return false, false and true.
	/// </summary>
	public bool setTargetABuildingBeforeIfNot(bool targetedNow) {
		if (!targetedABuildingBefore) {
			targetedABuildingBefore = targetedNow;
			return false;
		}
		return true;
	}
}

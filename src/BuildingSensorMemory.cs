/*
 * Rebuilds a defense building's list of visible targets and judges whether an entity can be
 * attacked. Both judgements go through the CombatRangeBehavior passed to the base class. Detection
 * uses the building's blocking pivot cell, its collision size and the model's AttackRange.
 */
using System.Collections.Generic;

public class BuildingSensorMemory : SensorMemory
{
    public DefenseBuilding owner;

    public BuildingSensorMemory(DefenseBuilding owner, CombatRangeBehavior convatRangeBehavior)
        : base(convatRangeBehavior)
    {
        this.owner = owner;
    }
    
    public override void updateVision()
    {
        // The list is cleared before the AirTargets check, so a model with AirTargets set ends
        // every update with an empty list.
        entitiesOnFieldOfView.Clear();        
  
        int fovUnits = 0;
		if (!owner.buildingModel.AirTargets)
		{
			IList<Unit> units = owner.getTeam().getOpponent().getUnits();
			for (int i = 0; i < units.Count; i++)
			{
                // Opponent units that are spawning, dead or disabled are skipped before any range
                // test.
                if (!units[i].isSpawning() && !units[i].isDead() && !units[i].isDisabled())
				{
                    bool detected = convatRangeBehavior.isTargetDetectable(owner.getBlockingPivotCell(),
                        owner.cellsCollW, owner.cellsCollH, units[i].cell, units[i].cellsCollW,
                        units[i].cellsCollH, owner.buildingModel.AttackRange);
					if (detected)
					{
						entitiesOnFieldOfView.Add(units[i]);
						fovUnits++;
					}
						
				}
			}
			// Corpses are only considered inside the non-AirTargets branch, and only those whose
			// isAlive reports true.
			if (owner.buildingModel.DeadTargets)
			{
				IList<DeadCharacter> deads = owner.battleMap.getDeadCharacters();
				for (int i = 0; i < deads.Count; i++)
				{
					if (deads[i].isAlive())
					{
                        bool detected = convatRangeBehavior.isTargetDetectable(owner.getBlockingPivotCell(),
                            owner.cellsCollW, owner.cellsCollH, deads[i].cell, deads[i].cellsCollW,
                            deads[i].cellsCollH, owner.buildingModel.AttackRange);
						if (detected)
						{
							entitiesOnFieldOfView.Add(deads[i]);
						}
					}
				}
			}           
		} 
    }

    public override bool isEntityAttacable(BattleMapGameEntity entity)
    {
        // Rejects null entities and entities whose state is dead or disabled before asking the
        // range behaviour.
        return entity != null && entity.state != BattleMapGameEntity.Status.dead && entity.state != BattleMapGameEntity.Status.disabled && convatRangeBehavior.isTargetAttackable(owner, entity);
    }
}

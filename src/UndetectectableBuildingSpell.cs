/*
 * Hides detectable buildings the trigger reaches: each is recorded and sent
 * Msg_MakeBuildingUndetectable. A coroutine started by init sends Msg_MakeBuildingDetectable to
 * all of them after StartDelay plus DurationActive seconds. When the first building is hidden, the
 * hierarchy navigation grid over its footprint plus a one-cell ring is saved into extraHrchCost
 * and then raised. destroy re-enables detection at once and restores the grid from that copy,
 * while enableInmediateAllBuildings first stops further triggers.
 */
using C5;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GarnoVik;

using BattleMapGameEntityList = C5.LinkedList<GarnoVik.BattleMapGameEntity>;
using BattleMapGameEntityArrayList = C5.ArrayList<GarnoVik.BattleMapGameEntity>;
using System;

public class UndetectectableBuildingSpell : Spell
{
    /// <summary>
    /// Null until the first detectable building triggers; after that it holds at least one
    /// building, which destroy relies on when it reads index 0.
    /// </summary>
    private List<Building> _undetecBuildings;

    /// <summary>
    /// Saved hierarchy grid values for the first building's area, one cell wider on every side.
    /// </summary>
    private Grid extraHrchCost;
    private Boolean canceled;

    public UndetectectableBuildingSpell()
    {

    }

    public override bool init(BattleMap world, SpellModel spellModel, Point centerCell, BattleMapGameEntity entityTarget, GameTrigger gameTrigger, Effect effect)
    {
        base.init(world, spellModel, centerCell, entityTarget, gameTrigger, effect);

        StartCoroutine(enableBuildingsDetection(spellModel.StartDelay + spellModel.DurationActive));

        return true;
    }

    public void enableInmediateAllBuildings()
    {
        // canceled makes onTriggerHandler ignore every later trigger; after destroy, detection
        // messages are sent again by a coroutine 0.1 seconds later.
        canceled = true;
        destroy();

        StopCoroutine(enableBuildingsDetection(0.1f));
        StartCoroutine(enableBuildingsDetection(0.1f));
    }

    private void changeHrchCost(Boolean recoverPreviousTID, Building target)
    {
        /* adjust hrchcost for acting as a wall.*/
        Grid hrchNavGrid = this.battleMap.map.hrchyNavGrid;

        Point hrchLoc
             = GridUtility.gridSpaceToGridSpace(target.cell, Constants.BATTLE_MAP_GRID_SPACE, Constants.BATTLE_MAP_HRCHY_GRID_SPACE);

        Int32 gridX = hrchLoc.x;
        Int32 gridY = hrchLoc.y;

        // Building sizes are divided by 4 with integer division: Width 8 and Height 12 give gridW
        // 2 and gridH 3, so the loops cover a 4 by 5 area starting at hrchLoc minus one on each
        // axis.
        Int32 gridW = target.buildingModel.Width  / 4;
        Int32 gridH = target.buildingModel.Height / 4;

        if (recoverPreviousTID == false)
        {
                /* giving +2 to leave the surroundings to be walls */
            extraHrchCost = new Grid( (target.buildingModel.Width /4) + 2, (target.buildingModel.Height /4) + 2);
        }

        for (int y = 0; y < gridH + 2; ++y)
        {
            for (int x = 0; x < gridW + 2; ++x)
            {
                Int32 gX = gridX + x - 1;
                Int32 gY = gridY + y - 1;

                // Restore mode reads extraHrchCost, so it needs the save pass for the same
                // building to have run first.
                if (recoverPreviousTID == true)
                {
                    /* reverse */
                    Int32 zValue = extraHrchCost.getValue(x, y);
                    hrchNavGrid.setValue(gX, gY, zValue);
                }
                else
                {
                    Boolean isTheSurroundingsWall = (x == 0 || y == 0  ||
                                                    x == gridW +1 ||
                                                    y == gridH +1);
                
                    /* Save grid as it was */
                    Int32 zValue = hrchNavGrid.getValue(gX, gY);
                    extraHrchCost.setValue(x, y, zValue);

                    // Ring cells only get 15 where they held 0, which keeps any nonzero value
                    // already there, while every footprint cell is set to 15.
                    if (isTheSurroundingsWall == true)
                    {
                        /* Obstacle could be outside of the grid */
                        if (zValue == 0)
                           hrchNavGrid.setValue(gX, gY, 15);
                    }
                    else
                    {
                        hrchNavGrid.setValue(gX, gY, 15);
                    }
                }

            }
        }

        return;
    }

    protected override void onTriggerHandler(BattleMapGameEntity mapGameEntity)
    {
        if (canceled) return;

        // The cast assumes only buildings reach this trigger; buildings that are not detectable
        // are skipped.
        Building b = (Building)mapGameEntity;
        if (b.isDetectable())
        {
            // Only the first building changes the grid; later ones are just added and hidden.
            if (_undetecBuildings == null)
            {
                _undetecBuildings = new List<Building>(1);

                changeHrchCost(false, b);
            }

            _undetecBuildings.Add(b);

            MessageDispatcher.Instance.DispatchMsg(0, 0, b.getID(),
                                                   MessageType.Msg_MakeBuildingUndetectable, null, true);
        }
    }

    private IEnumerator enableBuildingsDetection(Single waitTime)
    {
        yield return new WaitForSeconds(waitTime);

        enableBuildingsDetection();
    }

    private void enableBuildingsDetection()
    {
        if (_undetecBuildings != null)
        {
            for (Int32 i = 0; i < _undetecBuildings.Count; ++i)
            {
                MessageDispatcher.Instance.DispatchMsg(0, 0,
                                                       _undetecBuildings[i].getID(),
                                                       MessageType.Msg_MakeBuildingDetectable,
                                                       null, true);
            }
        }
    }

    public override void render() { }

    public override void destroy()
    {
        // At once: the spell's object is destroyed in this frame, before a coroutine of it would run.
        enableBuildingsDetection();

        // Restoring uses index 0, the building whose area was saved.
        if (_undetecBuildings != null)
            changeHrchCost(true, _undetecBuildings[0]);

        base.destroy();
    }

    public Int32 getBuildingIgnoredAmount( )
    {
        if (_undetecBuildings != null)
            return _undetecBuildings.Count;

        return 0;
    }

    public List<Building> getBuildingIgnored()
    {
        return _undetecBuildings;
    }
}

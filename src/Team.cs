/*
 * Holds one side of a battle map: its units and, for the defender, its buildings, and drives their
 * per-frame update. onGameOpen picks an update mode from the scene. In attack or replay it also
 * listens for the battle start, when a defender with defense buildings starts updating them too.
 * Defense buildings are collected only by addBuilding in attack mode, so onGameOpen must run
 * before buildings are added. The remove methods and onGameClose unregister entities from
 * EntityManager and return units to the pool. The notify methods message teammates through
 * MessageDispatcher.
 */
using System.Collections.Generic;
using UnityEngine;

public class Team
{
    // do not update during spell casting and etc.
    // only if - its during attack as a defense or vise versa
    const int UPDATE_NOTHING = 0;
    // its presumably is used during attack only
    // do not update defenses and buildings, just units
    const int UPDATE_ONLY_UNITS = 1;
    // update units and def buildings by default.
    // also defenses have attackRange.
    // and AI needs that in Matrix for attackers.
    // that requires it for defender after battle begins only.
    const int UPDATE_UNITS_AND_DEF_BUILDINGS = 2;
    // also update traps for village
    const int UPDATE_UNITS_AND_ALL_BUILDINGS = 3;

    public delegate void UpdateMethod(float dt);

    public TID action;

    IList<Unit> units;
    /// <summary>
    /// Created only for the defender. For the attacker it stays null, so addBuilding,
    /// removeBuilding and getBuildings need a defender team.
    /// </summary>
    IList<Building> buildings;
    /// <summary>
    /// Stays null until addBuilding receives a defense in attack mode, so callers of
    /// getDefBuildings must handle null.
    /// </summary>
    IList<DefenseBuilding> defenseBuildings;

    Team opponent;
    BattleMap world;
    /// <summary>
    /// Mirrors isDefender. It guards getNumBuildings and the building teardown in onGameClose.
    /// </summary>
    bool hasBuildings;

    bool isAttackMode;

    /// <summary>
    /// Holds one of the UPDATE_ constants. It is 0, UPDATE_NOTHING, until onGameOpen sets it, so
    /// update does nothing before then.
    /// </summary>
    int updateState;

    public Team(BattleMap world, bool isDefender)
    {
        this.world = world;
        units = new List<Unit>();
        hasBuildings = isDefender;
        if(isDefender)
            buildings = new List<Building>();

        if (isDefender)
            action = TeamAction.defender;
        else
            action = TeamAction.attack;

    }

    public void onGUI()
    {

    }
    public void onGameOpen()
    {
        // isAttackMode must be set before any addBuilding call, because that method reads it.
        isAttackMode = Singleton<SceneManager>.Instance.isAttackOrReplay();
        if (isAttackMode)
        {
            // we might listen for buildingRemoval as well.
            world.getAttackManager().getBattleController().OnStartBattle += onStartBattle;
            
            // Attack and replay start with units only; defenses are added later by onStartBattle.
            updateState = UPDATE_ONLY_UNITS;
        }
        else if (Singleton<SceneManager>.Instance.isVillage() 
            && action == TeamAction.defender)
            updateState = UPDATE_UNITS_AND_ALL_BUILDINGS;
        else
            updateState = UPDATE_ONLY_UNITS;
    }
    public void update(float dt)
    {

        switch (updateState)
        {
            case UPDATE_NOTHING:
                break;
            case UPDATE_ONLY_UNITS:
                updateUnits(dt);
                break;
            case UPDATE_UNITS_AND_DEF_BUILDINGS:
                updateUnitsAndDefBuildingsAttack(dt);
                break;
            case UPDATE_UNITS_AND_ALL_BUILDINGS:
                updateVillage(dt);
                break;
        }
    }
    void onStartBattle()
    {
        // The attacker, or a defender with no defense buildings, keeps updating units only.
        if (action==TeamAction.defender
            &&defenseBuildings!=null && defenseBuildings.Count > 0)
        {
            updateState= UPDATE_UNITS_AND_DEF_BUILDINGS;
            
        }
    }
    public void updateUnitsAndDefBuildingsAttack(float dt)
    {
        updateUnits(dt);
        updateDefenseBuildings(dt);
    }

    public void updateVillage(float dt)
    {
        updateUnits(dt);
        updateAllBuildings(dt);
    }
    void emptyUpdate(float dt)
    {
        // for attack
    }

    void updateDefenseBuildings(float dt)
    {
        // Walks backwards so that RemoveAt never shifts an entry still to be visited. A disabled
        // defense is finalized and dropped, except the two army defense TIDs, which stay in the
        // list.
        for (int i = defenseBuildings.Count - 1; i >= 0; i--)
        {
            defenseBuildings[i].update(dt);

            if (defenseBuildings[i].state == BattleMapGameEntity.Status.disabled &&
                        defenseBuildings[i].buildingModel.TID != TID.TID_BUILDING_DEFENSE_ARMY &&
                        defenseBuildings[i].buildingModel.TID != TID.TID_BUILDING_PVE_DEFENSE_ARMY)
            {
                defenseBuildings[i].finalize();
                defenseBuildings.RemoveAt(i);
            }
        }
    }
    void updateAllBuildings(float dt)
    {
        for (int i =0; i<buildings.Count; ++i)
        {
            buildings[i].update(dt);
        }
    }
    void updateUnits(float dt)
    {
        Unit unit;
        // Walks backwards for the same reason. A disabled unit is removed instead of updated that
        // frame.
        for (int i =units.Count-1;i>=0;--i)
        {
            unit = units[i];
            if(unit.state== BattleMapGameEntity.Status.disabled)
            {
                removeUnit(unit,i);
                continue;
            }
            unit.update(dt);
        }
    }
    public void removeUnitAtIndx(int indx)
    {
        removeUnit(units[indx],indx);
    }
    public void removeUnit(Unit unit, int indx =-1)
    {
        // indx is the unit's known position in units and saves a search; -1 removes by reference
        // instead.
        if(indx!=-1)
        {
            units.RemoveAt(indx);
        }
        else
            units.Remove(unit);
        
        // Order: EntityManager, then finalize, then pool release. The unit's cell and ID are
        // overwritten last.
        Singleton<EntityManager>.Instance.removeEntity(unit);
        unit.finalize();
        PoolSystem.unitPrefabPool.free(unit.gameObject);
        unit.setCell(-10000,-10000);
        unit.setID(int.MinValue);
        
    }
    public void addUnit(Unit u)
    {
        units.Add(u);    
    }
    public Unit spawnUnitInBattle(int unitID, Point cell)
    {               
        // The ID must already be registered with EntityManager as a Unit. The unit is spawned at
        // cell, but this method does not add it to units.
        Unit unit = (Unit)Singleton<EntityManager>.Instance.getEntityFromID(unitID);
        unit.spawn(cell);
        return unit;
    }
    public void addBuilding(Building b)
    {
        buildings.Add(b);
        // Only attack mode keeps defenses in their own list. The cast expects every defense TID to
        // belong to a DefenseBuilding.
        if (isAttackMode && PathFinderExtensions.isAnyDefense(b.buildingModel.TID))
        {
            if (defenseBuildings == null)
                defenseBuildings = new List<DefenseBuilding>();
            defenseBuildings.Add((DefenseBuilding)b);
        }
     }

    public void removeDefenseBuilding(DefenseBuilding b)
    {
        // Outside attack mode no defense list is kept, so this does nothing.
        if (isAttackMode)
            defenseBuildings.Remove(b);
    }

    public bool removeBuilding(Building building, bool destroyGameObj = true, int indx = -1)
    {
        // With an index the result stays true; without one it is whether Remove found the
        // building. The building is not taken out of defenseBuildings here.
        bool result = true;
        Singleton<EntityManager>.Instance.removeEntity(building);
        if (indx != -1)
        {
            buildings.RemoveAt(indx);
        }
        else
        {
            result = buildings.Remove(building);
        }
        if (destroyGameObj)
        {
            GameObject.Destroy(building.gameObject);
        }
        return result;
    }
    public int getNumUnits()
    {
        return units.Count;
    }
    public int getNumBuildings()
    {
        if (hasBuildings)
            return buildings.Count;
        return 0;
    }
    public IList<Unit> getUnits()
    {
        return units;
    }
    public IList<Building> getBuildings()
    {
        return buildings;
    }
    public Team getOpponent()
    {
        return opponent;
    }
    public void setOpponent(Team op)
    {
        opponent = op;
    }
    public void onGameClose()
    {
        // Undoes the subscription made in onGameOpen. It is skipped when the attack manager is
        // already gone.
        if (isAttackMode &&
            world.getAttackManager() != null)
        {
            world.getAttackManager().getBattleController().OnStartBattle -= onStartBattle;
        }

        for (int i = 0; i < units.Count; i++)
        {
            units[i].finalize();
            Singleton<EntityManager>.Instance.removeEntity(units[i]);
            PoolSystem.unitPrefabPool.free(units[i].gameObject);
        }
        units.Clear();
        if (hasBuildings)
        {
            for (int i = 0; i < buildings.Count; i++)
            {
                buildings[i].finalize();
                Singleton<EntityManager>.Instance.removeEntity(buildings[i]);
                GameObject.Destroy(buildings[i].gameObject);
            }
            buildings.Clear();
        }
        // Runs whether or not this team had buildings.
        Building.clearStaticVars();
        if (defenseBuildings != null)
            defenseBuildings.Clear();
    }

    public void notifyTeamOfUnitRemoval(Unit unitRemoved)
    {
        for (int i = units.Count - 1; i >= 0; i--)
        {
            // Every unit except the removed one is told, and then the defender's defense buildings
            // too.
            if (unitRemoved != units[i])
            {
                Singleton<MessageDispatcher>.Instance.DispatchMsg(0, 0, units[i].getID(), MessageType.Msg_UnitRemoved, unitRemoved, true, true);
            }
        }
        if (action == TeamAction.defender && defenseBuildings != null)
        {
            for (int i = 0; i < defenseBuildings.Count; ++i)
            {
                Singleton<MessageDispatcher>.Instance.DispatchMsg(0, 0, defenseBuildings[i].getID(), MessageType.Msg_UnitRemoved, unitRemoved, true, true);
            }
        }
    }
    public void notifyTeamILeftAttackingEntity(BattleMapGameEntity entityLeftAttacking, Unit sender)
    {
        for (int i = 0; i < units.Count; ++i)
        {
            if (units[i] != sender)
            {
                Singleton<MessageDispatcher>.Instance.DispatchMsg(0, 0, units[i].getID(), MessageType.Msg_EntityLeftAttacking,
                    entityLeftAttacking, true, true);
            }
        }
    }

    public void notifyTeam(double delay, int sender, MessageType msgType, System.Object additionalInfo)
    {
        for (int i = units.Count - 1; i >= 0; i--)
        {
            // Here the sender is matched by ID. Defense buildings are told even when one of them
            // is the sender.
            if (units[i].getID() != sender)
                Singleton<MessageDispatcher>.Instance.DispatchMsg(delay, sender, units[i].getID(), msgType, additionalInfo, true, true);
        }
        if (action == TeamAction.defender && defenseBuildings != null)
        {
            for (int i = 0; i < defenseBuildings.Count; ++i)
            {
                Singleton<MessageDispatcher>.Instance.DispatchMsg(delay, sender, defenseBuildings[i].getID(), msgType, additionalInfo, true, true);
            }
        }
    }

    public void notifyTeamOfBuildingRemoval(Building buildingEntity, Unit sender = null)
    {
        for (int i = 0; i < units.Count; i++)
        {
            // A null sender matches no unit, so every unit is told. Defense buildings are not
            // told.
            if (sender != units[i])
            {
                Singleton<MessageDispatcher>.Instance.DispatchMsg(0, 0, units[i].getID(), MessageType.Msg_BuildingRemoved,
                                    buildingEntity, true, true);
            }
        }
    }

    public IList<DefenseBuilding> getDefBuildings()
    {
        return defenseBuildings;
    }

    public void render()
    {
    }
}

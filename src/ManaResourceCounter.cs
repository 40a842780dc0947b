/*
 * Mana resource counter that is shown only while the battle map holds a spell house. Every scene
 * load sets visibility from the map whatever the current state is. The first finish-upgrade
 * callback from a spawned spell house switches the counter on and ends the spawn subscription.
 */
using UnityEngine;

using System.Collections.Generic;

using TMPro;
//ManaResourceCounter
public class ManaResourceCounter : ResourceCounter
{
    protected override void Awake()
    {
        base.Awake();

        BattleMapGameEntity.BuildingSpawnEvent += onBuildingSpawn;
    }

    protected override void OnDestroy()
    {
        BattleMapGameEntity.BuildingSpawnEvent -= onBuildingSpawn;
        base.OnDestroy();
    }

    protected override void sceneloaded()
    {
        base.sceneloaded();

        List<Building> buildings = Singleton<BattleMap>.Instance.getAllBuidingsByType(TID.TID_BUILDING_SPELL_HOUSE);

        gameObject.SetActive(buildings.Count > 0);
    }

    private void onBuildingSpawn(Building building)
    {
        if (building.getCommonModel().getTID() == TID.TID_BUILDING_SPELL_HOUSE)
        {
            // Every spawned spell house gets this listener, so whichever one finishes building
            // first activates the counter.
            building.getController().getListeners().addFinishUpgradeListener(onFinishBuildSpellHouse);
        }
    }

    private void onFinishBuildSpellHouse(bool finishOk)
    {
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }

        //Unregister event:
        Building firstSpellHouse = Singleton<BattleMap>.Instance.getAllBuidingsByType(TID.TID_BUILDING_SPELL_HOUSE)[0];

        // The listener is removed from the first spell house the map lists, and later spawns are
        // no longer watched.
        firstSpellHouse.getController().getListeners().removeFinishUpgradeListener(onFinishBuildSpellHouse);

        BattleMapGameEntity.BuildingSpawnEvent -= onBuildingSpawn;
    }
}

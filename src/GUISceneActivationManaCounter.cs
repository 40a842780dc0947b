/*
 * Shows this element only while the battle map holds a spell house. Each scene load checks the
 * map. Until the element is switched on, every spell house that spawns gets a finish-upgrade
 * listener. The first finish-upgrade callback activates the element and drops both its listener
 * and the spawn subscription.
 */
using UnityEngine;

using System.Collections.Generic;

using TMPro;
//GUISceneActivationManaCounter
public class GUISceneActivationManaCounter : GUISceneActivation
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
    public override void sceneLoaded()
    {
        base.sceneLoaded();

        if (gameObject.activeSelf)
        {
            List<Building> buildings = Singleton<BattleMap>.Instance.getAllBuidingsByType(TID.TID_BUILDING_SPELL_HOUSE);

            gameObject.SetActive(buildings.Count > 0);
        }
    }

    /// <summary>
    /// The listener goes on every spell house that spawns, so whichever one finishes first triggers
    /// activation.
    /// </summary>
    private void onBuildingSpawn(Building building)
    {
        if (building.getCommonModel().getTID() == TID.TID_BUILDING_SPELL_HOUSE)
        {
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

        // The listener is taken off the first spell house the map lists, and the spawn
        // subscription ends, so later spell houses add no more listeners.
        firstSpellHouse.getController().getListeners().removeFinishUpgradeListener(onFinishBuildSpellHouse);

        BattleMapGameEntity.BuildingSpawnEvent -= onBuildingSpawn;

    }
}

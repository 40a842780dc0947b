/*
 * Keeps the building manager's main base level in step with this town hall. After a finished load
 * or upgrade it refreshes the shop and sends an unlock command for each building or trap type
 * whose allowed count goes from zero at the previous level to above zero at the current one. It
 * also stores a lives count clamped to a global maximum and announces every change.
 */
using UnityEngine;
using System.Collections.Generic;
using GarnoVik.Game;

public class TownHall : BuildingResource
{
    public delegate void OnChangeLifes(int currentLifes, int maxLifes);
    public event OnChangeLifes onChangeLifes = null;

    [SerializeField]
    private int _currentLifes = 0;

    public override bool init(BattleMap world, BuildingModel buildingExcelInfo, Team team, Point cell, int level, int id)
    {
        bool Ok = base.init(world, buildingExcelInfo, team, cell, level, id);

        // The same handler serves finished loads and finished upgrades, so unlock commands are
        // also sent after a load that reports success. The base level is set immediately as well.
        if (Singleton<SceneManager>.Instance.isVillage())
        {		
            battleMapEntityController.getListeners().addFinishUpgradeListener(finishUpgrade);
            battleMapEntityController.getListeners().addFinishLoadListener(finishUpgrade);

            Singleton<BuildingManager>.Instance.setMainBaseLevelUp(this.buildingModel.Level);
        }

        return Ok;
    }
	
	private void finishUpgrade(bool finishOk)
	{
		if(finishOk)
		{
			Singleton<BuildingManager>.Instance.setMainBaseLevelUp(this.buildingModel.Level);

            // Updating museum
            if (Singleton<GUIManager>.Instance != null)
            {
                Singleton<GUIManager>.Instance.updateShopData();
            }

            // Searching for buildings that can be unlocked
            IList<BuildingModel> _listModels = BuildingModel.getAllExcelRowsFirstLevel();
            int actualLevel = this.buildingModel.Level;
            int lastLevel = this.buildingModel.Level - 1;
            // Level 1 has no previous level, so the unlock scan is skipped. Example: at level 5, a
            // type allowed 0 at level 4 and 2 at level 5 gets an UnlockBuilding command.
            if (lastLevel > 0)
            {
                for (int i = _listModels.Count - 1; i >= 0; --i)
                {
                    if (TownHallLevelModel.getMaxBuildingPerTHLevel(_listModels[i], lastLevel) == 0)
                    {
                        if (TownHallLevelModel.getMaxBuildingPerTHLevel(_listModels[i], actualLevel) > 0)
                        {
                            // Send the network this building is alive
                            Client.sendCmd(CMD.UnlockBuilding, ((int) _listModels[i].getTID()).ToString());
                        }
                    }
                }
            }

            // Searching for traps that can be unlocked
            IList<TrapModel> _listModelsTraps = TrapModel.getAllExcelRowsFirstLevel();
            if (lastLevel > 0)
            {
                for (int i = _listModelsTraps.Count - 1; i >= 0; --i)
                {
                    if (TownHallLevelModel.getMaxBuildingPerTHLevel(_listModelsTraps[i], lastLevel) == 0)
                    {
                        if (TownHallLevelModel.getMaxBuildingPerTHLevel(_listModelsTraps[i], actualLevel) > 0)
                        {
                            // Send the network this building is alive
                            Client.sendCmd(CMD.UnlockBuilding, ((int)_listModelsTraps[i].getTID()).ToString());
                        }
                    }
                }
            }

        }
	}

    public int getCurrentLifes()
    {
        return _currentLifes;
    }

    /// <summary>
    /// Sets the current lifes. Only the village can use this, or the server.
    /// </summary>
    /// <param name="lifes">Lifes.</param>
    public void setCurrentLifes(int lifes)
    {
        // Zero or negative input resets the count to MAX_TOWN_HALL_LIVES instead of storing it.
        // Example: 0 stores the maximum.
        if (lifes <= 0)
        {
            lifes = GlobalsModel.FindByName("MAX_TOWN_HALL_LIVES").NumberValue;
        }

        _currentLifes = lifes;

        if (onChangeLifes != null)
        {
            onChangeLifes(_currentLifes, GlobalsModel.FindByName("MAX_TOWN_HALL_LIVES").NumberValue);
        }
    }

    public bool isFullLifes()
    {
        return getCurrentLifes() >= GlobalsModel.FindByName("MAX_TOWN_HALL_LIVES").NumberValue;
    }
}

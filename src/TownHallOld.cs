using UnityEngine;

/// <summary>
/// Village-only town hall variant that passes its level to the building manager and refreshes the
/// shop after each successful load or upgrade.
/// </summary>
public class TownHallOld : Building
{
    public override bool init(BattleMap world, BuildingModel buildingExcelInfo, Team team, Point cell, int level, int id)
    {
        bool Ok = base.init(world, buildingExcelInfo, team, cell, level, id);

        if (Singleton<SceneManager>.Instance.isVillage())
        {
            // Finished loads and finished upgrades share one handler.
            battleMapEntityController.getListeners().addFinishUpgradeListener(this.finishUpgrade);
            battleMapEntityController.getListeners().addFinishLoadListener(this.finishUpgrade);
        }

        return Ok;
    }
    
    private void finishUpgrade(bool finishOk)
    {
        if(finishOk)
        {
            Singleton<BuildingManager>.Instance.setMainBaseLevelUp(this.buildingModel.Level);

            if (Singleton<GUIManager>.Instance != null)
            {
                // Updating museum
                Singleton<GUIManager>.Instance.updateShopData();
            }
        }
    }
}

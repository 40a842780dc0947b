/*
 * Support building that, in attack or replay scenes, collects the unit models that take part in
 * battle for it, subscribing to the support-unit loading event there. Upgrades notify the player's
 * support system.
 */
using System.Collections.Generic;

/// <summary>
/// Support army.
/// </summary>
public class SupportArmy : HouseBuilding
{
    /// <summary>
    /// Created only in attack or replay scenes; elsewhere it stays null.
    /// </summary>
    private IList<UnitModel> unitModels;

    public override bool init(BattleMap world, BuildingModel buildingInfo, Team team, Point cell, int level, int id)
    {
        bool Ok = base.init(world, buildingInfo, team, cell, level, id);

        if (Singleton<SceneManager>.Instance.isAttackOrReplay())
        {
            unitModels = new List<UnitModel>(5);

            Singleton<JSONManager>.Instance.OnSupportUnitsWereLoaded += onUnitsWhereLoaded;
        }

        return Ok;
    }

    protected override void finishUpgrade(bool finishOk)
    {
        base.finishUpgrade(finishOk);
        Singleton<DataPersistent>.Instance.getMainPlayer().getSupportSys().onSupportChange();
    }

    /// <summary>
    /// Ignores a model already in the list. Assumes an attack or replay scene, since only there is
    /// the list created.
    /// </summary>
    public void addUnitModelForBattle(UnitModel unitM)
    {
        if (!unitModels.Contains(unitM))
        {
            unitModels.Add(unitM);
        }
    }

    public IList<UnitModel> getUnitModels()
    {
        return unitModels;
    }

    /// <summary>
    /// Unsubscribes under the same scene condition init used to subscribe.
    /// </summary>
    public override void destroy()
    {
        base.destroy();

        if (Singleton<SceneManager>.Instance.isAttackOrReplay())
        {
            Singleton<JSONManager>.Instance.OnSupportUnitsWereLoaded -= onUnitsWhereLoaded;
        }
    }
}

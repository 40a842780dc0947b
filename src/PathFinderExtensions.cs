/// <summary>
/// The TID kinds the path finder and the battle map tell apart. A pattern TID (ANY_*) matches every TID of
/// its kind; resources and defenses are the buildings whose BuildingClass says so.
/// </summary>
public static class PathFinderExtensions
{
    public static bool isAnyBuilding(this TID tid)
    {
        return TIDExtensions.isBuildingTid(tid);
    }

    public static bool isAnyTrap(this TID tid)
    {
        return TIDExtensions.isTrapTid(tid);
    }

    public static bool isAnyEnvironment(TID tid)
    {
        return 20000 <= (int)tid && (int)tid <= 29999;
    }

    public static bool isAnyResource(TID tid)
    {
        return buildingClassIs(tid, "Resource");
    }

    public static bool isAnyDefense(TID tid)
    {
        return buildingClassIs(tid, "Defense");
    }

    static bool buildingClassIs(TID tid, string buildingClass)
    {
        if (!isAnyBuilding(tid)) return false;
        BuildingModel model = BaseModel<BuildingModel>.getByTID(tid);
        return model != null && model.BuildingClass == buildingClass;
    }

    /// <summary>True when tid is pattern itself or of the kind an ANY_* pattern names.</summary>
    public static bool isTid(TID tid, TID pattern)
    {
        if (tid == pattern) return true;
        bool unit = TIDExtensions.isUnitTid(tid);
        bool building = isAnyBuilding(tid);
        bool wall = tid == TID.TID_BUILDING_WALL;
        switch (pattern)
        {
            case TID.ANY: return tid != TID.TID_NONE;
            case TID.ANY_BUT_WALL: return tid != TID.TID_NONE && !wall;
            case TID.ANY_UNIT:
            case TID.ANY_UNIT_DYNAMIC: return unit;
            case TID.ANY_BUILDING:
            case TID.ANY_UNIT_STATIC_OR_BUILDING: return building;
            case TID.ANY_BUILDING_BUT_WALL:
            case TID.ANY_UNIT_STATIC_OR_BUILDING_BUT_WALL: return building && !wall;
            case TID.ANY_UNIT_OR_BUILDING_BUT_WALL: return unit || building && !wall;
            case TID.ANY_UNIT_DYNAMIC_OR_BUILDING: return unit || building;
            case TID.ANY_RESOURCE: return isAnyResource(tid);
            case TID.ANY_DEFENSE: return isAnyDefense(tid);
            default: return false;
        }
    }
}

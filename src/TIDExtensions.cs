/*
 * Maps building class names and TIDs to categories, and packs a TID kind plus a range into one int
 * code for GameTrigger. getRangeCodeOf adds the range to a base picked from the TID's kind.
 * getOverlapRangeCode adds the range to 200, and getRangeOfRangeCode gets the range back as the
 * remainder mod 100. The is… tests sort a TID by its numeric band.
 */
using System.Collections.Generic;


public static class TIDExtensions
{
    // cache for storing local buildingClass strings to TID
    public static IDictionary<string, TID> buildingClassToTIDCache = new Dictionary<string, TID>
    {
        {"Building", TID.ANY_BUILDING},
        {"Resource", TID.ANY_RESOURCE},
        {"Defense", TID.ANY_DEFENSE},
        {"Wall", TID.TID_BUILDING_WALL}
    };
    // Ranges are not TIDs, they are just codes for
    // GameTrigger to know when to collect those.
    public static int getRangeCodeOf(TID tid, int range)
    {
        TID rangeTID;
        // Resource is tested before defense, and defense before wall, so the first matching kind
        // decides the base.
        if (PathFinderExtensions.isAnyResource(tid))
            rangeTID = TID.TID_RANGE_ANY_RESOURCE;
        else if (PathFinderExtensions.isAnyDefense(tid))
            rangeTID = TID.TID_RANGE_ANY_DEFENSE;
        else if (PathFinderExtensions.isTid(tid, TID.TID_BUILDING_WALL))
            rangeTID = TID.TID_RANGE_ANY_WALL;
        else
            rangeTID = TID.TID_RANGE_ANY;
        return (int)rangeTID + range;
    }
    public static int getOverlapRangeCode(int range)
    {
        // Example: a range of 7 gives 207. isOverlapRangeCode accepts 207 because 207/100*100 is
        // 200, and getRangeOfRangeCode(207) returns 7. The round trip holds only for ranges 0 to
        // 99.
        return 200 + range;
    }
    public static bool isRangeCode(int rangeCode)
    {
        return 100 < rangeCode && rangeCode < 1000;
    }
    public static bool isOverlapRangeCode(this int rangeCode)
    {
        return rangeCode/100*100 == 200;
    }
    public static int getRangeOfRangeCode(this int rangeCodeFound)
    {
        return rangeCodeFound % 100;
    }

    public static TID buildingClassToTID(string buildingClass)
    {
        TID tid = TID.TID_NONE;
        // Lookups use the dictionary's default case-sensitive comparer. For example, "Wall" gives
        // TID_BUILDING_WALL, while "Tower", null or empty gives ANY_BUILDING.
        if (string.IsNullOrEmpty(buildingClass) || !buildingClassToTIDCache.TryGetValue(buildingClass, out tid))
        {
            // On a miss, TryGetValue sets tid to default, so the fallback has to be assigned after
            // it.
            tid = TID.ANY_BUILDING;
        }
        return tid;
    }
    public static bool isBuildingTid(this TID tid)
    {
        return 10000 <= (int)tid && (int)tid <= 19999;
    }
    public static bool isUnitTid(this TID tid)
    {
        return 90000 <= (int)tid && (int)tid <= 99999;
    }
    public static bool isDeadCharacterTID(this TID tid)
    {
        return 350000 <= (int)tid && (int)tid <= 359999;
    }
    public static bool isSpellTid(this TID tid)
    {
        return 30000 <= (int)tid && (int)tid <= 39999;
    }
    public static bool isTrapTid(TID tid)
    {
        return 210000 <= (int)tid && (int)tid <= 219999;
    }
    /// <summary>
    /// True when found is the TID looked for, or of a kind it names (e.g. ANY_DEFENSE): the test of
    /// PathFinderExtensions.isTid(found, lookFor).
    /// </summary>
    public static bool isTid(this TID lookFor, TID found)
    {
        // The arguments are swapped: the receiver is the kind sought, and it goes in as the second
        // argument.
        return PathFinderExtensions.isTid(found, lookFor);
    }
    public static string ToStringAsInt(this TID tid)
    {
        return ((int)tid).ToString();
    }
}

/// <summary>
/// The main player's scout: one scouter that goes to a node, waits there and comes back
/// (TID_BIG_MAP_MOVABLE_UNIT_SCOUT moves).
/// </summary>
public class ScoutSys : UnitsSys
{
    public ScoutSys() : base(TID.TID_BIG_MAP_MOVABLE_UNIT_SCOUT)
    {
    }

    /// <summary>Sends the scout to the node destNodeID on destCell; null while it is away.</summary>
    public MovableItem sendScout(string destNodeID, Point destCell)
    {
        UnitProfiles scout = new UnitProfiles();
        scout.addUnits(TID.TID_SCOUTER, 1, 1);
        return sendUnitsToDest(destNodeID, destCell, scout, null, BigMapMoveInfo.Action.WaitThenReturn);
    }
}

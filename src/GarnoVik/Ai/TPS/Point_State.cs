// Unit.cs names the point states TPS.Point_State (importing only GarnoVik.Ai), so the namespace is given that short name everywhere.
global using TPS = GarnoVik.Ai.TPS;

namespace GarnoVik.Ai.TPS
{
    /// <summary>
    /// State of a place to attack from around a target (TacticalPositionSystem): free ground, taken by
    /// a unit on its way to it, or taken by a unit attacking from it. Stored as a byte.
    /// </summary>
    public enum Point_State : byte
    {
        GROUND = 0,
        RESERVED = 1,
        OCCUPIED = 2
    }
}

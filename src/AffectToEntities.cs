/// <summary>Which kind of entity a trigger, spell or area effect acts on.</summary>
public enum AffectToEntities
{
    Unit,
    Building,
    UnitAndBuilding,
    DeadUnit
}

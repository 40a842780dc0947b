/// <summary>
/// A building that holds units (the one a unit is associated with, e.g. a house building).
/// </summary>
public interface IUnitHolder
{
}

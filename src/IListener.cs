/// <summary>
/// Marks a set of listener lists that an entity's controller runs (see BuildingControllerListeners).
/// </summary>
public interface IListener
{
}

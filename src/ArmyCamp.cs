/// <summary>
/// The army camp: a resource building whose resource is population (BuildingResource does the
/// work): its room is the housing space of the player's army, and the army's units gather at it.
/// </summary>
public class ArmyCamp : BuildingResource
{
}

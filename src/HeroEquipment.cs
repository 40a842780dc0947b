/// <summary>
/// The equipment a hero unit carries into battle (set on the unit with setEquipment).
/// </summary>
public class HeroEquipment
{
}

/// <summary>
/// Shared HUD slot with the progress of the town hall's repair (same parts as the upgrade bar).
/// </summary>
public class BHUDRepairBarParent : BHUDUpgradeBarParent
{
}

/// <summary>
/// Shared HUD slot with the progress of clearing a piece of scenery (same parts as the upgrade bar).
/// </summary>
public class BHUDRemoveBarParent : BHUDUpgradeBarParent
{
}

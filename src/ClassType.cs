/// <summary>
/// Weapon types that are not named by a TID (the other weapons take the WeaponTID of their projectile
/// or the TID of their kind as type). Negative, so it never equals a TID.
/// </summary>
public static class ClassType
{
    public const int Type_AoE = -1;
}

/// <summary>
/// The effect names a shooter's model gives to what it fires (e.g. the hit effect of a ballistic
/// projectile).
/// </summary>
public interface ICommonEffectModel
{
    string getHitEffect();
}

/// <summary>
/// A projectile kind (data/ProjectileModel.csv), found by Name from a unit's or building's Projectile.
/// ProjectileClass ("Projectile", "Ballistic" or "WaveBall") picks its prefab pool, ImpactBehaviour
/// ("Damage", "Heal", "Poses", "Revive") what its hit does, WeaponTID the weapon that fires it.
/// </summary>
public class ProjectileModel : BaseModel<ProjectileModel>, ICommonEffectModel
{
    public string Name;
    public string ProjectileClass;
    public TID WeaponTID;
    public string ImpactBehaviour;
    public string ExportName;
    public bool IsBallistic;
    public float Speed;
    public float LifeTime;
    public float Radius;
    public float StartOffset;
    public float StartHeight;
    public bool UseRotate;
    public bool UseTopLayer;
    public string TravelingEffect;
    public string HitEffect;

    public string getHitEffect() { return HitEffect; }
}

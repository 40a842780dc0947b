using UnityEngine;

/// <summary>
/// What a floating element shows (BattleMap.addFloatingElement): its kind, its text (e.g. the damage),
/// whether it is a critical hit, how long it floats (seconds) and where it starts (world position).
/// </summary>
public class FloatingElementInfo
{
    public FloatingElementType type;
    public string text;
    public bool criticalHit;
    public float lifeTime;
    public Vector3 position;
}

using UnityEngine;

/// <summary>The game's own colours.</summary>
public static class ColorExtensions
{
    public static readonly Color lightRed = new Color(1f, 0.45f, 0.45f);
    public static readonly Color darkYellow = new Color(0.85f, 0.65f, 0f);
    /// <summary>Tint of a poisoned unit's health bar.</summary>
    public static readonly Color PoisonColor = new Color(0.45f, 0.85f, 0.2f);
}

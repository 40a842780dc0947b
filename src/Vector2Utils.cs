using UnityEngine;

public static class Vector2Utils
{
    /// <summary>Angle in degrees of the direction from "from" to "to", counter-clockwise from +x.</summary>
    public static float angleDegree(Vector2 from, Vector2 to)
    {
        return Mathf.Atan2(to.y - from.y, to.x - from.x) * Mathf.Rad2Deg;
    }

    public static float distanceSq(Vector2 a, Vector2 b)
    {
        return (a - b).sqrMagnitude;
    }
}

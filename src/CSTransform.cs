using UnityEngine;

/// <summary>
/// Sets parts of a transform and keeps the rest: setPosition moves x and y and keeps z, setRotationZ
/// turns about z (degrees) and keeps x and y, and so on.
/// </summary>
public static class CSTransform
{
    public static Vector2 getPosition(Transform t)
    {
        return t.position;
    }

    public static void setPosition(Transform t, Vector2 pos)
    {
        t.position = new Vector3(pos.x, pos.y, t.position.z);
    }

    public static void setZ(Transform t, float z)
    {
        Vector3 p = t.position;
        t.position = new Vector3(p.x, p.y, z);
    }

    public static Vector2 getLocalPosition(Transform t)
    {
        return t.localPosition;
    }

    public static void setLocalPosition(Transform t, Vector2 pos)
    {
        t.localPosition = new Vector3(pos.x, pos.y, t.localPosition.z);
    }

    public static void setRotationZ(Transform t, float angleDegrees)
    {
        Vector3 e = t.eulerAngles;
        t.eulerAngles = new Vector3(e.x, e.y, angleDegrees);
    }

    /// <summary>Turns about z to face the direction dir (its angle from +x).</summary>
    public static void setRotationZ(Transform t, Vector2 dir)
    {
        setRotationZ(t, Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg);
    }

    public static void setScale(Transform t, float x, float y)
    {
        t.localScale = new Vector3(x, y, t.localScale.z);
    }

    public static void setLocalScaleX(Transform t, float x)
    {
        Vector3 s = t.localScale;
        t.localScale = new Vector3(x, s.y, s.z);
    }

    public static void setLocalScaleXY(Transform t, float scale)
    {
        t.localScale = new Vector3(scale, scale, t.localScale.z);
    }
}

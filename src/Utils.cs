using UnityEngine;

/// <summary>
/// Small helpers: the eight facing directions, magnitudes, and a seeded random sequence that plays the
/// same on every device (battles and replays draw from it).
/// </summary>
public static class Utils
{
    /// <summary>Facing directions, clockwise from north.</summary>
    public enum Orientation { Or_N, Or_NE, Or_E, Or_SE, Or_S, Or_SW, Or_W, Or_NW }

    private static uint randState;

    public static void initDeterministicRandom(int seed)
    {
        randState = (uint)seed;
    }

    /// <summary>Next number of the seeded sequence, from 0 to max - 1.</summary>
    public static int genNextDeterministicRandNum(int max)
    {
        randState = randState * 1103515245u + 12345u;
        return (int)((randState >> 16) & 0x7fff) % max;
    }

    public static bool randBool()
    {
        return Random.value < 0.5f;
    }

    public static float fastMagnitude(float sqrMagnitude)
    {
        return Mathf.Sqrt(sqrMagnitude);
    }

    public static float fastMagnitude(float x, float y)
    {
        return Mathf.Sqrt(x * x + y * y);
    }

    /// <summary>
    /// Sprites are drawn facing east; the westward facings are their mirror images. A westward or
    /// is turned into its eastward twin and the transform is flipped on x; any other faces unflipped.
    /// </summary>
    public static void setOrientation(ref Orientation or, Transform t)
    {
        bool mirrored = or == Orientation.Or_W || or == Orientation.Or_NW || or == Orientation.Or_SW;
        if (or == Orientation.Or_W) or = Orientation.Or_E;
        else if (or == Orientation.Or_NW) or = Orientation.Or_NE;
        else if (or == Orientation.Or_SW) or = Orientation.Or_SE;
        Vector3 s = t.localScale;
        s.x = mirrored ? -Mathf.Abs(s.x) : Mathf.Abs(s.x);
        t.localScale = s;
    }
}

using UnityEngine;

/// <summary>
/// Debug checks and debug drawing. The circles and lines are scene-view drawings for the developer;
/// there is no scene view here, so they draw nothing.
/// </summary>
public static class DebugUtils
{
    /// <summary>Logs an error when the condition does not hold (as Unity's Debug.Assert does).</summary>
    public static void Assert(bool condition, string message)
    {
        if (!condition)
            Debug.LogError("Assertion failed: " + message);
    }

    public static void drawCircle(Vector3 center, float radius, Color color, int segments, float duration = 0f, bool depthTest = true, bool editorOnly = false)
    {
    }

    public static void drawLine(Vector3 start, Vector3 end, Color color, float duration = 0f, bool depthTest = true, bool editorOnly = false)
    {
    }
}

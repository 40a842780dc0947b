using UnityEngine;

/// <summary>Draws a text at a world position in the editor's scene view; no scene view is drawn here.</summary>
public static class TextGizmo
{
    public static void Draw(Vector3 pos, string text)
    {
    }
}

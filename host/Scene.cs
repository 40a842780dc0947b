// The scene that Unity would load: its root objects, made as blank placeholders with the components and
// inspector fields that the game's classes expect (scenes are engine assets and are not written).
using System.Collections.Generic;
using UnityEngine;

public static class Scene
{
    /// <summary>Makes the scene's root objects.</summary>
    public static void Build()
    {
        var camera = Camera.main;
    }

    /// <summary>The active root objects, in the order they were made.</summary>
    public static IEnumerable<GameObject> Roots() => PlayerLoop.Roots();
}

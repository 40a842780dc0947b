// Stand-in for UnityEngine.SceneManagement.SceneManager (Unity engine): LoadScene swaps the scene's objects for a fresh copy of the scene.
using System;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>Not a Unity member: makes the root objects of the scene with that build index (scenes are not written; the host sets this).</summary>
        public static Action<int> sceneBuilder;

        /// <summary>Destroys every object of the scene (OnDisable/OnDestroy run), then makes the scene's objects anew.</summary>
        public static void LoadScene(int sceneBuildIndex)
        {
            foreach (var root in PlayerLoop.Roots()) Object.DestroyImmediate(root);
            sceneBuilder?.Invoke(sceneBuildIndex);
        }
    }
}

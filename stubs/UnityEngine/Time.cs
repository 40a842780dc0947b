// Stand-in for UnityEngine.Time, Screen, Application and RuntimePlatform (Unity engine): game time advanced one fixed step (captureDeltaTime) per frame by the player loop.
namespace UnityEngine
{
    public static class Time
    {
        /// <summary>Seconds added per frame (not a Unity member; settable).</summary>
        public static float captureDeltaTime = 1f / 30f;
        static float s_levelLoad;
        public static float deltaTime => captureDeltaTime;
        public static float time { get; private set; }
        /// <summary>Game time and the time a pause took (which game time leaves out, as in Unity).</summary>
        public static float realtimeSinceStartup { get; private set; }
        public static float timeSinceLevelLoad => time - s_levelLoad;
        public static int frameCount { get; private set; }
        internal static void Advance(bool paused) { realtimeSinceStartup += captureDeltaTime; if (paused) return; frameCount++; time += captureDeltaTime; }
        internal static void Pass(float seconds) => realtimeSinceStartup += seconds;
        internal static void Reset() { time = realtimeSinceStartup = 0; frameCount = 0; s_levelLoad = 0; }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
    }

    public enum RuntimePlatform { OSXPlayer = 1, IPhonePlayer = 8, LinuxPlayer = 13 }

    public static class Application
    {
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static void Quit() => PlayerLoop.Quit();
        /// <summary>The app's id in its store; Unity's default when none is set.</summary>
        public static string identifier { get; set; } = "com.Company.ProductName";
        /// <summary>No browser here: the address is printed as the one line that opening it gives.</summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL " + url);
    }
}

// Stand-in for UnityEngine.Social (Unity engine): no sign-in service is here, so reports answer "not sent".
using System;

namespace UnityEngine
{
    public static class Social
    {
        public static void ReportProgress(string achievementID, double progress, Action<bool> callback) => callback?.Invoke(false);
        public static void ShowAchievementsUI() { }
    }
}

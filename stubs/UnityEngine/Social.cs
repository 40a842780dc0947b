// Stand-in for UnityEngine.Social and UnityEngine.SocialPlatforms.ILocalUser (Unity engine): no sign-in service is here, so the local user signs in on the device (as Unity's Local platform does); progress reports go to the Google Play Games stand-in (GooglePlayGames.cs), the active platform of the Android build.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public static class Social
    {
        public static ILocalUser localUser { get; } = new LocalUser();
        public static void ReportProgress(string achievementID, double progress, Action<bool> callback) => GooglePlayGames.PlayGamesPlatform.Instance.ReportProgress(achievementID, progress, callback);
        public static void ShowAchievementsUI() { }

        class LocalUser : ILocalUser
        {
            public bool authenticated { get; private set; }
            public void Authenticate(Action<bool> callback) { authenticated = true; callback?.Invoke(true); }
        }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }
}

// Stand-in for Google Play Games (the GooglePlayGames plugin for Unity): no game service is here, so each achievement's progress is kept in achievements.json beside the PlayerPrefs (a later start knows it) and a report is printed as one line instead of being sent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        public static PlayGamesPlatform Instance { get; } = new PlayGamesPlatform();

        // Progress in percent by achievement id, read and written on each call: it follows the PlayerPrefs folder.
        static string FilePath => Path.Combine(PlayerPrefs.Directory, "achievements.json");
        static Dictionary<string, double> Load() => File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, double>>(File.ReadAllText(FilePath)) : new Dictionary<string, double>();

        public BasicApi.Achievement GetAchievement(string achievementId)
        {
            Load().TryGetValue(achievementId, out double progress);
            return new BasicApi.Achievement { Id = achievementId, CurrentSteps = (int)Math.Min(progress, 100), TotalSteps = 100, IsUnlocked = progress >= 100 };
        }

        /// <summary>What Social.ReportProgress does on this platform: the progress recorded (100 unlocks), one line printed, the answer true.
        /// An achievement already unlocked needs nothing: the answer is true and nothing is sent, as the plugin does.</summary>
        internal void ReportProgress(string achievementId, double progress, Action<bool> callback)
        {
            var all = Load();
            if (all.GetValueOrDefault(achievementId) >= 100) { callback?.Invoke(true); return; }
            all[achievementId] = Math.Max(progress, all.GetValueOrDefault(achievementId));
            Directory.CreateDirectory(PlayerPrefs.Directory);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(all));
            Debug.Log("PlayGames ReportProgress " + achievementId + " " + progress + (all[achievementId] >= 100 ? " unlocked" : ""));
            callback?.Invoke(true);
        }
    }
}

namespace GooglePlayGames.BasicApi
{
    public class Achievement
    {
        public string Id { get; set; }
        public int CurrentSteps { get; set; }
        public int TotalSteps { get; set; }
        public bool IsUnlocked { get; set; }
    }
}

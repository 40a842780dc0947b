// Stand-in for UnityEngine.PlayerPrefs (Unity engine): keys kept in a JSON file, written on each change, read on first use.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, string> s_values; // type prefix: "i:", "f:" or "s:"
        static string s_dir;

        /// <summary>The folder of the prefs file: env var UNITY_PLAYERPREFS_DIR, else "garnovik-playerprefs" in the temp folder. Settable (tests); setting it reloads.</summary>
        public static string Directory
        {
            get => s_dir ??= Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS_DIR") is string d && d != "" ? d : Path.Combine(Path.GetTempPath(), "garnovik-playerprefs");
            set { s_dir = value; s_values = null; }
        }
        static string FilePath => Path.Combine(Directory, "playerprefs.json");

        static Dictionary<string, string> Values
        {
            get
            {
                if (s_values != null) return s_values;
                s_values = File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();
                return s_values;
            }
        }

        static string Get(string key, char type) => Values.TryGetValue(key, out var v) && v[0] == type ? v.Substring(2) : null;
        /// <summary>
        /// Each Set rewrites the whole file at once; Unity keeps changes in memory and writes them
        /// on Save or when the application quits.
        /// </summary>
        static void Set(string key, char type, string value) { Values[key] = type + ":" + value; Save(); }

        public static int GetInt(string key, int defaultValue = 0) => Get(key, 'i') is string v ? int.Parse(v, CultureInfo.InvariantCulture) : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Get(key, 'f') is string v ? float.Parse(v, CultureInfo.InvariantCulture) : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Get(key, 's') ?? defaultValue;
        public static void SetInt(string key, int value) => Set(key, 'i', value.ToString(CultureInfo.InvariantCulture));
        public static void SetFloat(string key, float value) => Set(key, 'f', value.ToString("R", CultureInfo.InvariantCulture));
        public static void SetString(string key, string value) => Set(key, 's', value ?? "");
        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }
        public static void DeleteAll() { Values.Clear(); Save(); }
        public static void Save()
        {
            System.IO.Directory.CreateDirectory(Directory);
            var tmp = FilePath + ".tmp";
            File.WriteAllText(tmp, JsonSerializer.Serialize(Values));
            File.Move(tmp, FilePath, true);
        }
    }
}

using UnityEngine;

/// <summary>
/// The game's saved strings, kept through PlayerPrefs. Mode.LocalGoogleCloud would also keep the
/// value in the player's cloud save; there is no cloud here, so every mode keeps the local copy only.
/// </summary>
public static class SaveSys
{
    public enum Mode { Local, LocalGoogleCloud }

    /// <summary>The keys the game saves under.</summary>
    public enum Persistent
    {
        LOGIN_FB_TOKEN,
        LOGIN_USER_ID,
        ACHIEVEMENTS,
        ACHIEVEMENT_POINTS,
        TUTURIAL_STEPS,
        CURRENT_LEVEL,
        LAST_CHAT_OPENEND,
        TOTAL_AREA_QUEST_COMPLETED,
        QUEST_AREA_FIRST_GET,
        RATE_APP_WINDOW,
        RECHARGE_MANA_FIRST_TIME,
        EQUIP_SPELL_FIRST_TIME,
    }

    public static string getString(string key, string defaultValue, Mode mode = Mode.Local)
    {
        return PlayerPrefs.GetString(key, defaultValue);
    }

    public static void setString(string key, string value, Mode mode = Mode.Local)
    {
        PlayerPrefs.SetString(key, value);
    }

    /// <summary>True when the key is saved with a value other than emptyValue.</summary>
    public static bool existKey(string key, string emptyValue, Mode mode = Mode.Local)
    {
        return PlayerPrefs.HasKey(key) && PlayerPrefs.GetString(key, emptyValue) != emptyValue;
    }
}

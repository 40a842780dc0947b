using System;

/// <summary>
/// The game's global settings (data/GlobalsModel.csv), one row per setting name, holding a whole
/// number and/or a fraction.
/// </summary>
public class GlobalsModel : BaseModel<GlobalsModel>
{
    public string Name;
    public int NumberValue;
    public float FloatValue;

    /// <summary>
    /// Gems to finish <paramref name="seconds"/> of waiting at once: straight lines between the
    /// settings SPEED_UP_GEMS_1_MIN, _1_HOUR, _1_DAY and _1_WEEK (at least 1 gem for any wait).
    /// </summary>
    public static int getGemsForTime(float seconds)
    {
        if (seconds <= 0)
            return 0;
        float[] secs = { 0, 60, 3600, 86400, 604800 };
        float[] gems = { 0, FindByName("SPEED_UP_GEMS_1_MIN").NumberValue, FindByName("SPEED_UP_GEMS_1_HOUR").NumberValue,
            FindByName("SPEED_UP_GEMS_1_DAY").NumberValue, FindByName("SPEED_UP_GEMS_1_WEEK").NumberValue };
        int i = 1;
        while (i < secs.Length - 1 && seconds > secs[i])
            i++;
        float value = gems[i - 1] + (gems[i] - gems[i - 1]) * (seconds - secs[i - 1]) / (secs[i] - secs[i - 1]);
        return Math.Max(1, (int)Math.Ceiling(value));
    }

    /// <summary>The share (0..1) of a collector's content that an attacker can loot.</summary>
    public static float getLootPercentageCollector()
    {
        return FindByName("LOOT_PERCENTAGE_COLLECTOR").NumberValue / 100f;
    }

    /// <summary>The share (0..1) of a storage's content that an attacker can loot.</summary>
    public static float getLootPercentageStorage()
    {
        return FindByName("LOOT_PERCENTAGE_STORAGE").NumberValue / 100f;
    }
}

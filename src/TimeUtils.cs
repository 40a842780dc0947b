using System;
using System.Collections.Generic;

/// <summary>
/// Durations as text, largest unit first: "2d 5h", "3m 20s". Seconds are shown when showSeconds is set,
/// when SecondsDisplayed.always is passed, or when the time is under a minute. Times under zero are
/// shown as zero.
/// </summary>
public static class TimeUtils
{
    public enum SecondsDisplayed { whenUnderAMinute, always }

    /// <summary>At most maxUnits units, e.g. 93784 s with 2 units gives "1d 2h".</summary>
    public static string getTimeString(double seconds, bool showSeconds = true, int maxUnits = 2)
    {
        return format(seconds, showSeconds, maxUnits);
    }

    public static string getTimeString(double seconds, bool showSeconds, SecondsDisplayed secondsDisplayed)
    {
        return format(seconds, showSeconds || secondsDisplayed == SecondsDisplayed.always, 2);
    }

    /// <summary>Every unit down to minutes (seconds as above), e.g. 93784 s gives "1d 2h 3m".</summary>
    public static string getFullTimeString(double seconds, bool showSeconds)
    {
        return format(seconds, showSeconds, int.MaxValue);
    }

    private static string format(double seconds, bool showSeconds, int maxUnits)
    {
        long total = (long)Math.Max(0, Math.Floor(seconds));
        long[] amounts = { total / 86400, total / 3600 % 24, total / 60 % 60, total % 60 };
        string[] units = { "d", "h", "m", "s" };
        bool withSeconds = showSeconds || total < 60;
        List<string> parts = new List<string>();
        for (int i = 0; i < amounts.Length && parts.Count < maxUnits; i++)
        {
            if (i == 3 && !withSeconds)
                break;
            // Leading zero units are skipped; once a unit is shown the following ones are too.
            if (amounts[i] == 0 && parts.Count == 0 && i < 3)
                continue;
            parts.Add(amounts[i] + units[i]);
        }
        return string.Join(" ", parts);
    }
}

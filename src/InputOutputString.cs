using System.Globalization;
using System.Threading;

/// <summary>
/// How the game writes and reads numbers as text (saved state, commands, replays): always with the
/// invariant culture ("1.5", never "1,5"), whatever the device's language.
/// </summary>
public static class InputOutputString
{
    public static void init()
    {
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
    }
}

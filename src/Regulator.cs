/// <summary>
/// Lets an update run a given number of times per second of battle time: isReady() is true once
/// a period has passed. Zero updates per second means ready on every call, a negative number
/// never. readyAtStart makes the first call ready at once (after reset too) instead of one period
/// later.
/// </summary>
public class Regulator
{
    private readonly double period;
    private readonly bool readyAtStart;
    private double nextReadySec;

    public Regulator(float updatesPerSecond, bool readyAtStart = false)
    {
        period = updatesPerSecond > 0 ? 1.0 / updatesPerSecond : updatesPerSecond < 0 ? -1 : 0;
        this.readyAtStart = readyAtStart;
        reset();
    }

    public bool isReady()
    {
        if (period == 0)
            return true;
        if (period < 0)
            return false;
        double now = SingletonEntity<GlobalTimePlanner>.Instance.battleNowSec();
        if (now < nextReadySec)
            return false;
        // Steps of a whole period keep the rate when frames don't fall on the period; after a
        // longer gap it starts again from now.
        nextReadySec += period;
        if (nextReadySec <= now)
            nextReadySec = now + period;
        return true;
    }

    /// <summary>Back to the state it was made in.</summary>
    public void reset()
    {
        nextReadySec = SingletonEntity<GlobalTimePlanner>.Instance.battleNowSec() + (readyAtStart ? 0 : period);
    }

    /// <summary>The next isReady() call is true.</summary>
    public void setReady()
    {
        nextReadySec = double.MinValue;
    }
}

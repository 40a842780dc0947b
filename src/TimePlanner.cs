using System;

/// <summary>
/// A timer of the GlobalTimePlanner. While registered, the planner keeps remainingTotalTimeSec up
/// to date each frame, calls onTimeChanged every interval seconds with the seconds left, and at
/// completeTimeSec calls onTimeChanged(0) and then the finish callback. Once unregistered,
/// remainingTotalTimeSec keeps its last value, so a paused timer can be restarted with it.
/// </summary>
public class TimePlanner : WorldTimeSecond
{
    public Action<double> onTimeChanged;
    public double remainingTotalTimeSec;

    private readonly InvokeTimeFinish onFinish;
    private readonly float interval;
    private double nextTickSec;

    public TimePlanner(int id, double completeTimeSec, InvokeTimeFinish onFinish, float interval, double nowSec)
        : base(id, completeTimeSec)
    {
        this.onFinish = onFinish;
        this.interval = interval;
        remainingTotalTimeSec = Math.Max(0, completeTimeSec - nowSec);
        nextTickSec = nowSec + interval;
    }

    /// <summary>Updates the time left; true once it is up.</summary>
    internal bool update(double nowSec)
    {
        remainingTotalTimeSec = Math.Max(0, completeTimeSec - nowSec);
        if (remainingTotalTimeSec <= 0)
            return true;
        if (interval > 0 && nowSec >= nextTickSec)
        {
            nextTickSec = nowSec + interval;
            if (onTimeChanged != null)
                onTimeChanged(remainingTotalTimeSec);
        }
        return false;
    }

    internal void finish()
    {
        if (onTimeChanged != null)
            onTimeChanged(0);
        if (onFinish != null)
            onFinish();
    }
}

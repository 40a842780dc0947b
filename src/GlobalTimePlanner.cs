using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The game's clocks and its timers. World time (nowSec) is in server seconds: it starts from the
/// device clock, is set from the server's time by startWithServerTimeSec, and moves on with the
/// game time (Time.time), so it stands still while the application is paused. Battle time is the
/// sum of the battle map's steps (addBattleSec, once a frame; a replay's are the recorded ones), kept
/// exactly in a double, so a replay's weapons, regulators and telegrams fall on the recording's frames
/// whenever it plays. Timers (TimePlanner) are kept by id and run by Update, once a frame.
/// </summary>
public class GlobalTimePlanner : SingletonEntity<GlobalTimePlanner>
{
    private double syncSec = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() / 1000.0;
    private float syncGameTime;
    private readonly List<TimePlanner> planners = new List<TimePlanner>();
    private double battleSec;

    public float battleDt { get { return Time.deltaTime; } }

    public double battleNowSec() { return battleSec; }
    public void addBattleSec(float dt) { battleSec += dt; }

    public double nowSec() { return syncSec + (Time.time - syncGameTime); }

    public int nowSecAsInt() { return (int)nowSec(); }

    public void startWithServerTimeSec(double serverSec)
    {
        syncSec = serverSec;
        syncGameTime = Time.time;
    }

    public bool isComplete(double completeTimeSec) { return nowSec() >= completeTimeSec; }

    /// <summary>Seconds until completeTimeSec; negative once it has passed.</summary>
    public double remainingTimeSec(double completeTimeSec) { return completeTimeSec - nowSec(); }

    public float remainingTimeSec(int completeTimeSec) { return (float)(completeTimeSec - nowSec()); }

    public TimePlanner createAndRegisterTimePlanerNow(int id, double timeSec, InvokeTimeFinish onFinish, float interval = 1f)
    {
        return createAndRegisterTimePlanner(id, timeSec, nowSec() + timeSec, onFinish, interval);
    }

    /// <summary>
    /// Registers a timer that ends at completeTimeSec (totalTimeSec is its whole length), replacing
    /// any timer with the same id.
    /// </summary>
    public TimePlanner createAndRegisterTimePlanner(int id, double totalTimeSec, double completeTimeSec, InvokeTimeFinish onFinish, float interval)
    {
        unRegisterPlanner(id);
        TimePlanner tp = new TimePlanner(id, completeTimeSec, onFinish, interval, nowSec());
        planners.Add(tp);
        return tp;
    }

    public TimePlanner findTimePlanner(int id)
    {
        return planners.Find(tp => tp.id == id);
    }

    public void unRegisterPlanner(int id)
    {
        planners.RemoveAll(tp => tp.id == id);
    }

    public void unRegisterPlanner(TimePlanner planner)
    {
        planners.Remove(planner);
    }

    /// <summary>
    /// Runs the timers: those whose time is up leave the planner and finish, earliest first (in
    /// registration order for equal times); the others tick. A timer that a callback unregisters
    /// earlier in the same pass does not run.
    /// </summary>
    public void Update()
    {
        double now = nowSec();
        foreach (TimePlanner tp in planners.OrderBy(p => p.completeTimeSec).ToList())
        {
            if (!planners.Contains(tp) || !tp.update(now))
                continue;
            planners.Remove(tp);
            tp.finish();
        }
    }
}

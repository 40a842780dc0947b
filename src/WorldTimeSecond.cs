/// <summary>
/// A moment in world time (server seconds, as GlobalTimePlanner.nowSec counts them) that a
/// registered timer waits for; the id finds the timer again in the planner.
/// </summary>
public class WorldTimeSecond
{
    public int id;
    public double completeTimeSec;

    public WorldTimeSecond(int id, double completeTimeSec)
    {
        this.id = id;
        this.completeTimeSec = completeTimeSec;
    }
}

using System;

/// <summary>
/// A message between game entities, carried by the MessageDispatcher: who sends it, who gets it
/// (entity ids), what it says, any extra data, and when it is due (dispatchTime, in battle
/// seconds). Telegrams order by dispatchTime, then by the order they were sent.
/// </summary>
public class Telegram : IComparable<Telegram>
{
    public int sender;
    public int receiver;
    public MessageType msg;
    public double dispatchTime;
    public object extraInfo;

    internal long sequence;
    internal bool warnIfNoReceiver;

    public Telegram() { }

    public Telegram(double dispatchTime, int sender, int receiver, MessageType msg, object extraInfo)
    {
        this.dispatchTime = dispatchTime;
        this.sender = sender;
        this.receiver = receiver;
        this.msg = msg;
        this.extraInfo = extraInfo;
    }

    public int CompareTo(Telegram other)
    {
        int c = dispatchTime.CompareTo(other.dispatchTime);
        return c != 0 ? c : sequence.CompareTo(other.sequence);
    }

    public override string ToString()
    {
        return "Telegram " + msg + " from " + sender + " to " + receiver + " at " + dispatchTime;
    }
}

using System;
using C5;
using UnityEngine;

/// <summary>
/// Delivers telegrams to game entities by id. A telegram with no delay goes to the receiver's
/// handleMessage at once; a delayed one waits in a priority queue, ordered by due time (battle
/// seconds), and is delivered by Update, once a frame, when due. The handle returned for a delayed
/// telegram finds or deletes it while it waits.
/// </summary>
public class MessageDispatcher : Singleton<MessageDispatcher>
{
    private readonly IntervalHeap<Telegram> queue = new IntervalHeap<Telegram>();
    private long sent;

    /// <summary>
    /// Sends msg from sender to receiver after delay seconds. deliverNow: a telegram without delay
    /// is delivered during this call (else at the next Update). warnIfNoReceiver: log a warning
    /// when the receiver is not found. Returns the handle of a queued telegram, null if delivered.
    /// </summary>
    public IPriorityQueueHandle<Telegram> DispatchMsg(double delay, int sender, int receiver, MessageType msg,
        object extraInfo = null, bool deliverNow = true, bool warnIfNoReceiver = true)
    {
        double now = SingletonEntity<GlobalTimePlanner>.Instance.battleNowSec();
        Telegram telegram = new Telegram(now + Math.Max(0, delay), sender, receiver, msg, extraInfo);
        telegram.sequence = ++sent;
        telegram.warnIfNoReceiver = warnIfNoReceiver;
        if (delay <= 0 && deliverNow)
        {
            discharge(telegram);
            return null;
        }
        IPriorityQueueHandle<Telegram> handle = null;
        queue.Add(ref handle, telegram);
        return handle;
    }

    /// <summary>Takes a waiting telegram out of the queue and returns it.</summary>
    public Telegram DeleteMsg(IPriorityQueueHandle<Telegram> handle)
    {
        return queue.Delete(handle);
    }

    /// <summary>True, with the telegram in tel, while the telegram of handle is waiting.</summary>
    public bool FindMsg(IPriorityQueueHandle<Telegram> handle, ref Telegram tel)
    {
        Telegram found;
        if (!queue.Find(handle, out found))
            return false;
        tel = found;
        return true;
    }

    /// <summary>Delivers every waiting telegram that is due, earliest first.</summary>
    public void DispatchDelayedMessages()
    {
        double now = SingletonEntity<GlobalTimePlanner>.Instance.battleNowSec();
        while (!queue.IsEmpty && queue.FindMin().dispatchTime <= now)
            discharge(queue.DeleteMin());
    }

    void Update()
    {
        DispatchDelayedMessages();
    }

    private void discharge(Telegram telegram)
    {
        BaseGameEntity receiver = Singleton<EntityManager>.Instance.getEntityFromID(telegram.receiver);
        if (receiver == null)
        {
            if (telegram.warnIfNoReceiver)
                Debug.LogWarning("No receiver with id " + telegram.receiver + " for " + telegram);
            return;
        }
        receiver.handleMessage(telegram);
    }
}

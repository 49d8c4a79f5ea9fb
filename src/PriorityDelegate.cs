using System;

/// <summary>
/// A listener of Notifications with its priority. Lists sort with the higher priority first, and
/// the latest added first within one priority (a score screen shown on "BusLineCompleted" by
/// the simulator comes after the driving activity has reported the line's time).
/// </summary>
public class PriorityDelegate : IComparable<PriorityDelegate>
{
    private static long created;
    private long order;

    /// <summary>
    /// The listener, typed dynamic so that Notifications' == compares target and method at run time
    /// (as Unity's compiler did for a Delegate): a new delegate of the same method finds it.
    /// </summary>
    public dynamic handler;
    public int priority;

    public PriorityDelegate(Delegate handler, int priority)
    {
        this.handler = handler;
        this.priority = priority;
        order = created++;
    }

    public int CompareTo(PriorityDelegate other)
    {
        int result = other.priority.CompareTo(priority);
        return result != 0 ? result : other.order.CompareTo(order);
    }
}

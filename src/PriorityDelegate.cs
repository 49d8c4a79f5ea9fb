using System;

/// <summary>
/// A listener of Notifications with its priority. Lists sort with the higher priority first, and
/// in the order the listeners were added within one priority.
/// </summary>
public class PriorityDelegate : IComparable<PriorityDelegate>
{
    private static long created;
    private long order;

    /// <summary>
    /// Typed Delegate, so == compares target and method: a new delegate of the same method finds it.
    /// </summary>
    public Delegate handler;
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
        return result != 0 ? result : order.CompareTo(other.order);
    }
}

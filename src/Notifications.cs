/*
 * Provides a static publish-subscribe bus in four classes, for callbacks taking zero to three
 * arguments. Each class keeps its own table from a 64-bit key to a listener list ordered by
 * priority. Each closed generic type, such as Notifications<string>, has a separate table, so a
 * listener is reached only by Invoke on the same class with the same type arguments. String
 * overloads hash the name with StringHelper.Hash and forward to the key overloads. Adding,
 * reprioritizing and removing listeners happen under a lock on the table.
 */
using System;
using System.Collections.Generic;

public static class Notifications
{
    /// <summary>
    /// A key's list is created on its first AddListener and stays in the table after its listeners
    /// are removed, possibly empty.
    /// </summary>
    private static SortedDictionary<ulong, List<PriorityDelegate>> sortedEventTable = new SortedDictionary<ulong, List<PriorityDelegate>>();

    #region CALLBACK

    public static void AddListener(string eventType, Callback handler, int priority = 0)
    {
        // Only the hash is kept, so two names with the same hash share one listener list.
        AddListener(StringHelper.Hash(eventType), handler, priority);
    }

    public static void ChangeListenerPriority(string eventType, Callback handler, int newPriority)
    {
        ChangeListenerPriority(StringHelper.Hash(eventType), handler, newPriority);
    }

    public static void RemoveListener(string eventType, Callback handler)
    {
        RemoveListener(StringHelper.Hash(eventType), handler);
    }

    public static void Invoke(string eventType)
    {
        // A name that never had listeners, or has none left, does nothing.
        Invoke(StringHelper.Hash(eventType));
    }

    public static void AddListener(ulong key, Callback handler, int priority = 0)
    {
        lock (sortedEventTable)
        {
            // A new key starts with a one-item list, which needs no sort.
            if (!sortedEventTable.ContainsKey(key))
            {
                List<PriorityDelegate> priorityHandlers = new List<PriorityDelegate>();
                priorityHandlers.Add(new PriorityDelegate(handler, priority));
                sortedEventTable.Add(key, priorityHandlers);
            }
            else
            {
                List<PriorityDelegate> priorityHandlers = sortedEventTable[key];
                // The same handler may be added more than once, and each entry is then called on
                // every Invoke.
                priorityHandlers.Add(new PriorityDelegate(handler, priority));
                // Sorting after each add puts the new entry in place by PriorityDelegate's
                // comparison; List.Sort does not keep insertion order among entries that compare
                // equal.
                priorityHandlers.Sort();
            }
        }
    }

    public static void ChangeListenerPriority(ulong key, Callback handler, int newPriority)
    {
        lock (sortedEventTable)
        {
            if (sortedEventTable.ContainsKey(key))
            {
                List<PriorityDelegate> priorityHandlers = sortedEventTable[key];
                foreach (PriorityDelegate deleg in priorityHandlers)
                {
                    // Only the first entry for this handler gets the new priority; later
                    // duplicates keep theirs.
                    if (deleg.handler == handler)
                    {
                        deleg.priority = newPriority;
                        break;
                    }
                }

                // Resorting makes the new priority decide the order from the next Invoke on.
                priorityHandlers.Sort();
            }
        }
    }

    public static void RemoveListener(ulong key, Callback handler)
    {
        lock (sortedEventTable)
        {
            // A key that is not in the table is ignored.
            if (sortedEventTable.ContainsKey(key))
            {
                List<PriorityDelegate> priorityHandlers = sortedEventTable[key];

                // Matches are collected first and removed in a second pass, because removing from
                // a List while foreach walks it throws InvalidOperationException.
                List<PriorityDelegate> toRemove = new List<PriorityDelegate>();
                
                foreach (PriorityDelegate deleg in priorityHandlers)
                {
                    // Every entry with this handler is collected, so all duplicates added by
                    // AddListener go in one call.
                    if (deleg.handler == handler)
                    {
                        toRemove.Add(deleg);
                    }
                }
                foreach (PriorityDelegate deleg in toRemove)
                {
                    priorityHandlers.Remove(deleg);
                }
            }
        }
    }

    /// <summary>
    /// Invoke walks a copy of the list taken under the lock, so a handler may add or remove a
    /// listener for the same key during the call; the change holds from the next call on.
    /// </summary>
    public static void Invoke(ulong key)
    {
        List<PriorityDelegate> priorityHandlers = null;
        lock (sortedEventTable)
        {
            if (sortedEventTable.ContainsKey(key))
            {
                // Handlers run after the lock is released, so other threads adding or removing
                // listeners are not held up while they run.
                priorityHandlers = new List<PriorityDelegate>(sortedEventTable[key]);
            }
        }
        if (priorityHandlers != null)
        {
            foreach (PriorityDelegate deleg in priorityHandlers)
            {
                // Entries added by this class carry a Callback, so the cast matches. A null
                // handler is skipped rather than called.
                Callback v = (Callback)deleg.handler;
                if (v != null)
                {
                    // Handlers run in list order, and an exception thrown by one stops the rest
                    // for this call.
                    v();
                }
            }
        }
    }

    #endregion
	
}

/// <summary>
/// Same scheme for one-argument callbacks. For example, a listener added through
/// Notifications&lt;int&gt; is not called by Notifications&lt;string&gt;.Invoke for the same name.
/// </summary>
public static class Notifications<T>
{
    /// <summary>
    /// Being static in a generic class, there is one table for each type given as T.
    /// </summary>
    private static SortedDictionary<ulong, List<PriorityDelegate>> sortedEventTable = new SortedDictionary<ulong, List<PriorityDelegate>>();

    #region CALLBACK

    public static void AddListener(string eventType, Callback<T> handler, int priority = 0)
    {
        AddListener(StringHelper.Hash(eventType), handler, priority);
    }

    public static void ChangeListenerPriority(string eventType, Callback<T> handler, int newPriority)
    {
        ChangeListenerPriority(StringHelper.Hash(eventType), handler, newPriority);
    }

    public static void RemoveListener(string eventType, Callback<T> handler)
    {
        RemoveListener(StringHelper.Hash(eventType), handler);
    }

    public static void Invoke(string eventType, T arg1)
    {
        // The single argument is hashed away from the name and passed unchanged to each listener.
        Invoke(StringHelper.Hash(eventType), arg1);
    }

    public static void AddListener(ulong key, Callback<T> handler, int priority = 0)
    {
        lock (sortedEventTable)
        {
            // A new key gets a one-item list; an existing list is resorted after the append.
            if (!sortedEventTable.ContainsKey(key))
            {
                List<PriorityDelegate> priorityHandlers = new List<PriorityDelegate>();
                priorityHandlers.Add(new PriorityDelegate(handler, priority));
                sortedEventTable.Add(key, priorityHandlers);
            }
            else
            {
                List<PriorityDelegate> priorityHandlers = sortedEventTable[key];
                priorityHandlers.Add(new PriorityDelegate(handler, priority));
                priorityHandlers.Sort();
            }
        }
    }

    public static void ChangeListenerPriority(ulong key, Callback<T> handler, int newPriority)
    {
        lock (sortedEventTable)
        {
            if (sortedEventTable.ContainsKey(key))
            {
                List<PriorityDelegate> priorityHandlers = sortedEventTable[key];
                // Only the first matching entry is changed before the resort.
                foreach (PriorityDelegate deleg in priorityHandlers)
                {
                    if (deleg.handler == handler)
                    {
                        deleg.priority = newPriority;
                        break;
                    }
                }
                priorityHandlers.Sort();
            }
        }
    }

    public static void RemoveListener(ulong key, Callback<T> handler)
    {
        lock (sortedEventTable)
        {
            if (sortedEventTable.ContainsKey(key))
            {
                List<PriorityDelegate> priorityHandlers = sortedEventTable[key];
                // Collecting first avoids changing the list while foreach walks it; every
                // duplicate entry is removed.
                List<PriorityDelegate> toRemove = new List<PriorityDelegate>();

                foreach (PriorityDelegate deleg in priorityHandlers)
                {
                    if (deleg.handler == handler)
                    {
                        toRemove.Add(deleg);
                    }
                }
                foreach (PriorityDelegate deleg in toRemove)
                {
                    priorityHandlers.Remove(deleg);
                }
            }
        }
    }

    public static void Invoke(ulong key, T arg1)
    {
        List<PriorityDelegate> priorityHandlers = null;
        lock (sortedEventTable)
        {
            if (sortedEventTable.ContainsKey(key))
            {
                // The copy is taken under the lock; the listeners are then called outside it with
                // arg1, in priority order.
                priorityHandlers = new List<PriorityDelegate>(sortedEventTable[key]);
            }
        }
        if (priorityHandlers != null)
        {
            foreach (PriorityDelegate deleg in priorityHandlers)
            {
                // Entries stored by this class hold a Callback<T>; null entries are skipped.
                Callback<T> v = (Callback<T>)deleg.handler;
                if (v != null)
                {
                    v(arg1);
                }
            }
        }
    }

    #endregion

}

/// <summary>
/// Two-argument version, used for example by the Invoke task with Notifications&lt;string,
/// string&gt;.
/// </summary>
public static class Notifications<T, U>
{
    /// <summary>
    /// A separate table exists for each pair of type arguments, so string and int pairs never see
    /// each other's listeners.
    /// </summary>
    private static SortedDictionary<ulong, List<PriorityDelegate>> sortedEventTable = new SortedDictionary<ulong, List<PriorityDelegate>>();

    #region CALLBACK

    public static void AddListener(string eventType, Callback<T, U> handler, int priority = 0)
    {
        AddListener(StringHelper.Hash(eventType), handler, priority);
    }

    public static void ChangeListenerPriority(string eventType, Callback<T, U> handler, int newPriority)
    {
        ChangeListenerPriority(StringHelper.Hash(eventType), handler, newPriority);
    }

    public static void RemoveListener(string eventType, Callback<T, U> handler)
    {
        RemoveListener(StringHelper.Hash(eventType), handler);
    }

    public static void Invoke(string eventType, T arg1, U arg2)
    {
        Invoke(StringHelper.Hash(eventType), arg1, arg2);
    }

    public static void AddListener(ulong key, Callback<T, U> handler, int priority = 0)
    {
        lock (sortedEventTable)
        {
            if (!sortedEventTable.ContainsKey(key))
            {
                List<PriorityDelegate> priorityHandlers = new List<PriorityDelegate>();
                priorityHandlers.Add(new PriorityDelegate(handler, priority));
                sortedEventTable.Add(key, priorityHandlers);
            }
            else
            {
                List<PriorityDelegate> priorityHandlers = sortedEventTable[key];
                priorityHandlers.Add(new PriorityDelegate(handler, priority));
                // Duplicates are kept as separate entries, and the list is resorted after every
                // append.
                priorityHandlers.Sort();
            }
        }
    }

    public static void ChangeListenerPriority(ulong key, Callback<T, U> handler, int newPriority)
    {
        lock (sortedEventTable)
        {
            if (sortedEventTable.ContainsKey(key))
            {
                List<PriorityDelegate> priorityHandlers = sortedEventTable[key];
                foreach (PriorityDelegate deleg in priorityHandlers)
                {
                    if (deleg.handler == handler)
                    {
                        // Only the first matching entry gets the new priority.
                        deleg.priority = newPriority;
                        break;
                    }
                }
                priorityHandlers.Sort();
            }
        }
    }

    public static void RemoveListener(ulong key, Callback<T, U> handler)
    {
        lock (sortedEventTable)
        {
            if (sortedEventTable.ContainsKey(key))
            {
                List<PriorityDelegate> priorityHandlers = sortedEventTable[key];
                // Two passes keep foreach from seeing the list change; every matching entry is
                // removed.
                List<PriorityDelegate> toRemove = new List<PriorityDelegate>();

                foreach (PriorityDelegate deleg in priorityHandlers)
                {
                    if (deleg.handler == handler)
                    {
                        toRemove.Add(deleg);
                    }
                }
                foreach (PriorityDelegate deleg in toRemove)
                {
                    priorityHandlers.Remove(deleg);
                }
            }
        }
    }

    public static void Invoke(ulong key, T arg1, U arg2)
    {
        List<PriorityDelegate> priorityHandlers = null;
        lock (sortedEventTable)
        {
            if (sortedEventTable.ContainsKey(key))
            {
                // The copy lets listeners run outside the lock; each one receives the same arg1
                // and arg2.
                priorityHandlers = new List<PriorityDelegate>(sortedEventTable[key]);
            }
        }
        if (priorityHandlers != null)
        {
            foreach (PriorityDelegate deleg in priorityHandlers)
            {
                // A null handler is skipped; the others are called in sorted order.
                Callback<T, U> v = (Callback<T, U>)deleg.handler;
                if (v != null)
                {
                    v(arg1, arg2);
                }
            }
        }
    }

    #endregion

}

/// <summary>
/// Three-argument version with its own table for each combination of T, U and V.
/// </summary>
public static class Notifications<T, U, V>
{
    private static SortedDictionary<ulong, List<PriorityDelegate>> sortedEventTable = new SortedDictionary<ulong, List<PriorityDelegate>>();

    #region CALLBACK

    public static void AddListener(string eventType, Callback<T, U, V> handler, int priority = 0)
    {
        AddListener(StringHelper.Hash(eventType), handler, priority);
    }

    public static void ChangeListenerPriority(string eventType, Callback<T, U, V> handler, int newPriority)
    {
        ChangeListenerPriority(StringHelper.Hash(eventType), handler, newPriority);
    }

    public static void RemoveListener(string eventType, Callback<T, U, V> handler)
    {
        RemoveListener(StringHelper.Hash(eventType), handler);
    }

    public static void Invoke(string eventType, T arg1, U arg2, V arg3)
    {
        Invoke(StringHelper.Hash(eventType), arg1, arg2, arg3);
    }

    public static void AddListener(ulong key, Callback<T, U, V> handler, int priority = 0)
    {
        lock (sortedEventTable)
        {
            if (!sortedEventTable.ContainsKey(key))
            {
                List<PriorityDelegate> priorityHandlers = new List<PriorityDelegate>();
                priorityHandlers.Add(new PriorityDelegate(handler, priority));
                sortedEventTable.Add(key, priorityHandlers);
            }
            else
            {
                List<PriorityDelegate> priorityHandlers = sortedEventTable[key];
                priorityHandlers.Add(new PriorityDelegate(handler, priority));
                // The same handler may appear several times; sorting keeps the list in priority
                // order after each add.
                priorityHandlers.Sort();
            }
        }
    }

    public static void ChangeListenerPriority(ulong key, Callback<T, U, V> handler, int newPriority)
    {
        lock (sortedEventTable)
        {
            if (sortedEventTable.ContainsKey(key))
            {
                List<PriorityDelegate> priorityHandlers = sortedEventTable[key];
                foreach (PriorityDelegate deleg in priorityHandlers)
                {
                    if (deleg.handler == handler)
                    {
                        // Only the first matching entry changes, and the resort below applies it.
                        deleg.priority = newPriority;
                        break;
                    }
                }

                priorityHandlers.Sort();
            }
        }
    }

    public static void RemoveListener(ulong key, Callback<T, U, V> handler)
    {
        lock (sortedEventTable)
        {
            if (sortedEventTable.ContainsKey(key))
            {
                List<PriorityDelegate> priorityHandlers = sortedEventTable[key];
                List<PriorityDelegate> toRemove = new List<PriorityDelegate>();
                foreach (PriorityDelegate deleg in priorityHandlers)
                {
                    if (deleg.handler == handler)
                    {
                        // Every matching entry is collected for removal, so duplicates all go.
                        toRemove.Add(deleg);
                    }
                }
                foreach (PriorityDelegate deleg in toRemove)
                {
                    priorityHandlers.Remove(deleg);
                }
            }
        }
    }

    public static void Invoke(ulong key, T arg1, U arg2, V arg3)
    {
        List<PriorityDelegate> priorityHandlers = null;
        lock (sortedEventTable)
        {
            if (sortedEventTable.ContainsKey(key))
            {
                // The copy lets listeners run outside the lock and receive the same three
                // arguments in order.
                priorityHandlers = new List<PriorityDelegate>(sortedEventTable[key]);
            }
        }
        if (priorityHandlers != null)
        {
            foreach (PriorityDelegate deleg in priorityHandlers)
            {
                Callback<T, U, V> v = (Callback<T, U, V>)deleg.handler;
                if (v != null)
                {
                    v(arg1, arg2, arg3);
                }
            }
        }
    }

    #endregion

}

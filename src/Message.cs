/*
 * A typed event bus: listeners register per event type with a priority, and Raise calls them in
 * priority order until one marks the event consumed with Use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;

public class GameEvent
{
    public bool isConsumed = false;

    public void Use()
    {
        isConsumed = true;
    }
}

public class EventMessenger
{
    /// <summary>
    /// Lower values run first, so highest (-2) runs before normal (0), and normal before lowest
    /// (2).
    /// </summary>
    public enum Priority : int
    {
        lowest = 2,
        low = 1,
        normal = 0,
        high = -1,
        highest = -2,
    }

    public delegate void EventDelegate<T> (T e) where T : GameEvent;
    public class PriorityDelegate
    {
        public Priority priority;
        public Delegate d;

        public PriorityDelegate(Priority priority, Delegate d)
        {
            this.priority = priority;
            this.d = d;
        }
    }

    private readonly Dictionary<Type, List<PriorityDelegate>> _delegates = new Dictionary<Type, List<PriorityDelegate>>();

    public EventMessenger() {}

    public void AddListener<T>(EventDelegate<T> listener, Priority priority = Priority.normal) where T : GameEvent
    {
        Type evtType = typeof (T);
        if (!_delegates.ContainsKey(evtType))
        {
        _delegates[evtType] = new List<PriorityDelegate>();
        }
        _delegates[evtType].Add(new PriorityDelegate(priority, listener));
        // The list is re-sorted after every add. OrderBy is stable, so adding high, then normal,
        // then another high runs high, high, normal.
        _delegates[evtType] = _delegates[evtType].OrderBy(x => x.priority).ToList();
    }

    public void RemoveListener<T>(EventDelegate<T> listener) where T : GameEvent
    {
        Type evtType = typeof (T);
        List<PriorityDelegate> priorityCallbacks;
        if (_delegates.TryGetValue(evtType, out priorityCallbacks))
        {
            // Delegate equality compares target and method, so a new delegate built from the same
            // method still matches.
            var foundDelegate = priorityCallbacks.Find(x => x.d == (Delegate)listener);
            priorityCallbacks.Remove(foundDelegate);
        }
    }

    public void Raise<T>(T e) where T : GameEvent
    {
        if (e == null)
        {
            throw new ArgumentNullException("e");
        }

        List<PriorityDelegate> callbacks;
        if (_delegates.TryGetValue(typeof(T), out callbacks))
        {
            for (var i = 0; i < callbacks.Count; i++)
            {
                // Entries are stored as Delegate, and the cast recovers the typed handler; an
                // entry that does not match the type is passed over.
                var callback = callbacks[i].d as EventDelegate <T>;
                    if (callback != null)
                {
                    callback(e);
                }

                // This is checked after every callback, so a listener that calls Use stops all
                // listeners after it.
                if (e.isConsumed)
                {
                    break;
                }
            }
        }
    }

    public void Clear()
    {
        _delegates.Clear();
    }
}

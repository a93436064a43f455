/*
 * Keeps two maps from event type to a combined delegate on one lazily created instance: one map
 * for handlers without an argument, one for handlers taking an object. FireEvent calls a type's
 * argument-less handlers first, then the argument handlers with the same arg.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// The game's event bus: handlers subscribe to an event type, with or without the event's argument.
/// A handler added twice is called twice; firing calls the handlers subscribed when it starts.
/// </summary>
public class EventDispatcher
{
    public delegate void EventDelegate();

    private static EventDispatcher _instance;
    private readonly Dictionary<EventTypes, EventDelegate> handlers = new Dictionary<EventTypes, EventDelegate>();
    private readonly Dictionary<EventTypes, Action<object>> argHandlers = new Dictionary<EventTypes, Action<object>>();

    public static EventDispatcher instance
    {
        get { return _instance ?? (_instance = new EventDispatcher()); }
    }

    public void Subscribe(EventTypes type, EventDelegate handler)
    {
        EventDelegate d;
        handlers.TryGetValue(type, out d);
        // When the type is new, TryGetValue leaves d null, and null + handler is just handler.
        handlers[type] = d + handler;
    }

    public void Subscribe(EventTypes type, Action<object> handler)
    {
        Action<object> d;
        argHandlers.TryGetValue(type, out d);
        argHandlers[type] = d + handler;
    }

    public void Unsubscribe(EventTypes type, EventDelegate handler)
    {
        EventDelegate d;
        if (handlers.TryGetValue(type, out d))
            handlers[type] = d - handler;
    }

    public void Unsubscribe(EventTypes type, Action<object> handler)
    {
        Action<object> d;
        if (argHandlers.TryGetValue(type, out d))
            argHandlers[type] = d - handler;
    }

    public void FireEvent(EventTypes type)
    {
        // The type's argument handlers still run and receive null.
        FireEvent(type, null);
    }

    public void FireEvent(EventTypes type, object arg)
    {
        EventDelegate d;
        if (handlers.TryGetValue(type, out d) && d != null)
            d();
        Action<object> a;
        if (argHandlers.TryGetValue(type, out a) && a != null)
            a(arg);
    }

    public void ClearAll()
    {
        handlers.Clear();
        argHandlers.Clear();
    }

    public void ClearAllExcept(List<EventTypes> keep)
    {
        // The keys are copied first because removing from a Dictionary while enumerating it
        // throws.
        foreach (var type in new List<EventTypes>(handlers.Keys))
            if (!keep.Contains(type)) handlers.Remove(type);
        foreach (var type in new List<EventTypes>(argHandlers.Keys))
            if (!keep.Contains(type)) argHandlers.Remove(type);
    }
}

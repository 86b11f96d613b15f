using System.Collections.Generic;
using sw.util;

/// <summary>
/// The game's event bus between C# and Lua. Listener ids are numbered per event name from 0, in the
/// order added, and never reused.
/// </summary>
public class EventDispatcher
{
    public delegate void EventBack(params object[] args);

    private static Dictionary<string, List<KeyValuePair<double, EventBack>>> listeners = new Dictionary<string, List<KeyValuePair<double, EventBack>>>();
    private static Dictionary<string, double> nextIds = new Dictionary<string, double>();
    private static Queue<KeyValuePair<string, object[]>> mainThreadEvents = new Queue<KeyValuePair<string, object[]>>();

    public static double AddEventListener(string name, EventBack back)
    {
        double id;
        nextIds.TryGetValue(name, out id);
        nextIds[name] = id + 1;
        if (!listeners.ContainsKey(name))
        {
            listeners[name] = new List<KeyValuePair<double, EventBack>>();
        }
        listeners[name].Add(new KeyValuePair<double, EventBack>(id, back));
        return id;
    }

    public static void RemoveEventListener(string name, double id)
    {
        if (listeners.ContainsKey(name))
        {
            listeners[name].RemoveAll(listener => listener.Key == id);
        }
    }

    public static void DispatchEvent(string name, params object[] args)
    {
        if (!listeners.ContainsKey(name))
        {
            return;
        }
        // A listener may add or remove listeners while it runs; one removed meanwhile is skipped.
        List<KeyValuePair<double, EventBack>> current = listeners[name];
        foreach (KeyValuePair<double, EventBack> listener in current.ToArray())
        {
            if (current.Contains(listener))
            {
                listener.Value(args);
            }
        }
    }

    /// <summary>
    /// Queued and delivered on the main thread at the next frame.
    /// </summary>
    public static void DispatchEventMainThread(string name, params object[] args)
    {
        lock (mainThreadEvents)
        {
            mainThreadEvents.Enqueue(new KeyValuePair<string, object[]>(name, args));
        }
        GameLoop.Ensure();
    }

    internal static void DeliverMainThreadEvents()
    {
        KeyValuePair<string, object[]>[] events;
        lock (mainThreadEvents)
        {
            events = mainThreadEvents.ToArray();
            mainThreadEvents.Clear();
        }
        foreach (KeyValuePair<string, object[]> e in events)
        {
            DispatchEvent(e.Key, e.Value);
        }
    }
}

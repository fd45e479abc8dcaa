/*
 * Keeps a list of listeners, each with its group, for every event name. AddListener skips a
 * listener that is already on that name, DetachListener removes it, and TriggerEvent calls each
 * listener in the order it was added.
 */
using System.Collections.Generic;

/// <summary>
/// Hands each triggered event to the listeners added under its name (IEvent.GetName()).
/// </summary>
public class EventManager : Singleton<EventManager>
{
    private class ListenerEntry
    {
        public IEventListener listener;
        public EventListenerGroupEnums group;
    }

    private Dictionary<string, List<ListenerEntry>> _listeners = new Dictionary<string, List<ListenerEntry>>();

    public void AddListener(IEventListener listener, string eventName, EventListenerGroupEnums group = EventListenerGroupEnums.None)
    {
        // A name's list is created on first use and is kept even after it is emptied.
        if (!_listeners.ContainsKey(eventName))
        {
            _listeners.Add(eventName, new List<ListenerEntry>());
        }
        if (!_listeners[eventName].Exists(entry => entry.listener == listener))
        {
            _listeners[eventName].Add(new ListenerEntry { listener = listener, group = group });
        }
    }

    public void DetachListener(IEventListener listener, string eventName)
    {
        if (_listeners.ContainsKey(eventName))
        {
            _listeners[eventName].RemoveAll(entry => entry.listener == listener);
        }
    }

    /// <summary>
    /// Returns whether a listener handled the event.
    /// </summary>
    public bool TriggerEvent(IEvent evt)
    {
        List<ListenerEntry> listeners;
        if (!_listeners.TryGetValue(evt.GetName(), out listeners))
        {
            // An event name that has never had a listener counts as unhandled.
            return false;
        }
        bool handled = false;
        // Iterates over a copy, so a listener that adds or detaches listeners while handling does
        // not break the loop; every listener is called, even after one has reported the event
        // handled.
        foreach (ListenerEntry entry in listeners.ToArray())
        {
            handled |= entry.listener.HandleEvent(evt);
        }
        return handled;
    }
}

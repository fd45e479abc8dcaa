using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sits beside an Animator: the animation clips' events call OnAnimationEvent with their name,
/// and the listeners added under that name are called.
/// </summary>
public class AnimationEventReciever : MonoBehaviour
{
    public delegate void AnimationEventHandler();

    private Dictionary<string, List<AnimationEventHandler>> _listeners = new Dictionary<string, List<AnimationEventHandler>>();

    public void AddEventListener(string eventName, AnimationEventHandler handler)
    {
        if (!_listeners.ContainsKey(eventName))
        {
            _listeners.Add(eventName, new List<AnimationEventHandler>());
        }
        _listeners[eventName].Add(handler);
    }

    public void RemoveEventListener(string eventName, AnimationEventHandler handler)
    {
        if (_listeners.ContainsKey(eventName))
        {
            _listeners[eventName].Remove(handler);
        }
    }

    public void RemoveAllListeners()
    {
        _listeners.Clear();
    }

    /// <summary>
    /// Called by the animation event named eventName.
    /// </summary>
    public void OnAnimationEvent(string eventName)
    {
        List<AnimationEventHandler> handlers;
        if (_listeners.TryGetValue(eventName, out handlers))
        {
            // a handler may add or remove listeners
            AnimationEventHandler[] handlersToCall = handlers.ToArray();
            for (int i = 0; i < handlersToCall.Length; i++)
            {
                handlersToCall[i]();
            }
        }
    }
}

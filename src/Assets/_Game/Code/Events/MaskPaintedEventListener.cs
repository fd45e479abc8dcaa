/*
 * Runs the completion callback given at construction for any event it receives, without inspecting
 * the event.
 */
using System;
using UnityEngine;

class MaskPaintedEventListener : IEventListener
{
    public readonly Action OnComplete;

    public MaskPaintedEventListener(Action OnComplete)
    {
        this.OnComplete = OnComplete;
    }

    public bool HandleEvent(IEvent evt)
    {
        OnComplete();
        return true;
    }
}

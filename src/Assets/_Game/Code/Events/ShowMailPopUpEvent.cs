/*
 * Carries the callback the mail listener runs after the mail pop-up closes.
 */
using System;
using UnityEngine;

public class ShowMailPopUpEvent : IEvent
{
    public readonly Action onDismissed;

    public ShowMailPopUpEvent(Action onDismissed)
    {
        this.onDismissed = onDismissed;
    }
    
    public string GetName()
    {
        return this.GetType().ToString();
    }
}

/*
 * Carries an optional dismiss callback, null when omitted, for the code entry view.
 */
using System;

public class ShowCodeEntryEvent : IEvent
{
    public readonly Action onDismiss;

    public ShowCodeEntryEvent(Action onDismiss = null)
    {
        this.onDismiss = onDismiss;
    }

    public string GetName()
    {
        return this.GetType().ToString();
    }
}

/*
 * Carries the callbacks the parental gate pop-up runs when the check passes or when it is
 * dismissed.
 */
using System;

public class ParentalGateEvent : IEvent
{
    public readonly Action onSuccess;
    public readonly Action onDismissed;

    public ParentalGateEvent(Action onSuccess, Action onDismissed)
    {
        this.onSuccess = onSuccess;
        this.onDismissed = onDismissed;
    }

    public string GetName()
    {
        return this.GetType().ToString();
    }
}

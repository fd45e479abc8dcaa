/*
 * Carries the offline message text plus optional retry and cancel callbacks, which are null when
 * omitted, for the listener to hand to the offline view.
 */
using UnityEngine;
using System;

public class OffLineEvent : IEvent
{
    public readonly string customText;
    public readonly Action onRetry;
    public readonly Action onCancel;

    public OffLineEvent(string customText, Action onRetry = null, Action onCancel = null)
    {
        this.customText = customText;
        this.onRetry = onRetry;
        this.onCancel = onCancel;
    }

    public string GetName()
    {
        return this.GetType().ToString();
    }
}

/*
 * Event reporting that a named view was opened (the default) or closed; its name matches the case
 * the analytics listener dispatches on.
 */
using UnityEngine;

public class AnalyticViewEvent : IEvent
{
    public const string NAME = "AnalyticViewEvent";

    public readonly string viewName;
    public readonly bool opened;

    public AnalyticViewEvent(string viewName, bool opened = true)
    {
        this.viewName = viewName;
        this.opened = opened;
    }

    public string GetName()
    {
        return AnalyticViewEvent.NAME;
    }
}

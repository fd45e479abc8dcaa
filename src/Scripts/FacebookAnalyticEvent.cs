/*
 * Event describing a custom analytics entry: an AnalyticNames type, parameters and an optional
 * value to sum, forwarded to the Facebook logger.
 */
using System.Collections.Generic;
using UnityEngine;

public class FacebookAnalyticEvent : IEvent
{
    public const string NAME = "FacebookAnalyticEvent";

    public readonly AnalyticNames eventType;
    public readonly Dictionary<string, object> eventParameters;
    public readonly float? valueToSum;

    public FacebookAnalyticEvent(AnalyticNames eventType, Dictionary<string, object> eventParameters = null, float? valueToSum = null)
    {
        this.eventType = eventType;
        // Null parameters become an empty dictionary so consumers can enumerate them, as
        // DebugEvent does.
        this.eventParameters = eventParameters ?? new Dictionary<string, object>();
        this.valueToSum = valueToSum;
    }

    public string GetName()
    {
        return FacebookAnalyticEvent.NAME;
    }
}

using System.Collections.Generic;
using UnityEngine;

public class FacebookAnalyticEvent : IEvent
{
    public const string NAME = "FacebookAnalyticEvent";

    public readonly AnalyticNames eventType;
    public readonly Dictionary<string, object> eventParameters;
    public readonly float? valueToSum;

    public FacebookAnalyticEvent(AnalyticNames eventType, Dictionary<string, object> eventParameters, float? valueToSum = null)
    {
        this.eventType = eventType;
        this.eventParameters = eventParameters;
        this.valueToSum = valueToSum;
    }

    public string GetName()
    {
        return FacebookAnalyticEvent.NAME;
    }
}

/*
 * Event for a Facebook event named by string, with parameters and a value; a value of 0 is sent
 * with no value at all.
 */
using System.Collections.Generic;
using UnityEngine;

public class FacebookStandardEvent : IEvent
{
    public const string NAME = "FacebookStandardEvent";

    public readonly string eventName;
    public readonly Dictionary<string, object> eventParameters;
    public readonly float valueToSum;

    public FacebookStandardEvent(string eventName, Dictionary<string, object> eventParameters, float valueToSum = 0)
    {
        this.eventName = eventName;
        // Unlike FacebookAnalyticEvent, a null dictionary is stored as null.
        this.eventParameters = eventParameters;
        this.valueToSum = valueToSum;
    }

    public string GetName()
    {
        return FacebookStandardEvent.NAME;
    }
}

/*
 * Event carrying one FTUE step, named "AnalyticFTUEEvent" to match the case the analytics listener
 * switches on, plus optional free-text details.
 */
using System.Collections.Generic;
using UnityEngine;

public class AnalyticFTUEEvent : IEvent
{
    public const string NAME = "AnalyticFTUEEvent";

    public readonly FTUEStepName stepName;

    string _stepDetails;

    public AnalyticFTUEEvent(FTUEStepName stepName, string stepDetails = "")
    {
        this.stepName = stepName;
        this._stepDetails = stepDetails;
    }

    public Dictionary<string, object> GetParamsDictionary()
    {
        Dictionary<string, object> paramDict = new Dictionary<string, object>()
        {
            {"step_name", stepName.ToString() },
        };

        // step_details is added only when details were given, so the default empty string yields
        // just step_name.
        if (!string.IsNullOrEmpty(_stepDetails))
        {
            paramDict.Add("step_details", _stepDetails);
        }

        return paramDict;
    }

    public string GetName()
    {
        return AnalyticFTUEEvent.NAME;
    }
}

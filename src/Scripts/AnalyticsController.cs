/*
 * Sends analytics to Facebook through FacebookController and times how long each named view stays
 * open. Every send is skipped silently unless analytics is enabled and FacebookController reports
 * it is initialized. Opening a view records the current realtime under its name, and closing reads
 * that time to add a duration.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class AnalyticsController
{
    private bool analyticsEnabled;
    private Dictionary<string, float> _viewOpenedTimes = new Dictionary<string, float>();

    public AnalyticsController(bool analyticsEnabled)
    {
        this.analyticsEnabled = analyticsEnabled;
    }

    public void SendViewOpenedEvent(string viewName)
    {
        // Reopening the same view overwrites its start time; entries are never removed, so a
        // second close without a reopen measures from the last open.
        _viewOpenedTimes[viewName] = Time.realtimeSinceStartup;

        SendFacebookAnalytic(new FacebookAnalyticEvent(
            eventType: AnalyticNames.VIEW,
            eventParameters: new Dictionary<string, object>() {
            { "view", viewName },
            { "type", "opened" }
        }));
    }

    public void SendViewClosedEvent(string viewName)
    {
        // -1 marks a close with no recorded open. Otherwise whole seconds, truncated: opened at
        // 10.2 s and closed at 13.9 s gives (int)3.7 = 3.
        int duration = -1;
        if (_viewOpenedTimes.ContainsKey(viewName))
        {
            duration = (int)(Time.realtimeSinceStartup - _viewOpenedTimes[viewName]);
        }

        SendFacebookAnalytic(new FacebookAnalyticEvent(
            eventType: AnalyticNames.VIEW,
            eventParameters: new Dictionary<string, object>() {
            { "view", viewName },
            { "type", "closed" },
            { "duration", duration }
        }));
    }

    public void SendFacebookAnalytic(FacebookAnalyticEvent fbAnalyticEvent)
    {
        if (this.analyticsEnabled && FacebookController.IsInitialized())
        {
            FacebookController.LogAppEvent(fbAnalyticEvent.eventType.ToString(), fbAnalyticEvent.valueToSum, fbAnalyticEvent.eventParameters);
            // Echoes every sent custom event to the Unity console.
            DebugEvent(fbAnalyticEvent.eventType.ToString(), fbAnalyticEvent.eventParameters);
        }
    }

    public void SendFacebookStandardEvent(FacebookStandardEvent fbStandardEvent)
    {
        if (this.analyticsEnabled && FacebookController.IsInitialized())
        {
            // A zero value is sent as null, so a standard event cannot report a value of exactly
            // 0.
            if (fbStandardEvent.valueToSum == 0)
            {
                FacebookController.LogAppEvent(fbStandardEvent.eventName, null, fbStandardEvent.eventParameters);
            }
            else
            {
                FacebookController.LogAppEvent(fbStandardEvent.eventName, fbStandardEvent.valueToSum, fbStandardEvent.eventParameters);
            }
        }
    }

    #region Debug

    public void DebugEvent(string eventName, Dictionary<string, object> parameters)
    {
        StringBuilder sb = new StringBuilder();
        // Rich-text color tags make the entry render green in the Unity console.
        sb.AppendLine(string.Format("<color=green>Analytic : {0}</color>", eventName));
        foreach (string key in parameters.Keys)
        {
            sb.AppendLine(string.Format("<color=green>   : {0} - {1}</color>", key, parameters[key]));
        }
        Debug.Log(sb.ToString());
    }

    #endregion
}

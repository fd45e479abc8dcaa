/*
 * Routes analytics events from the event system to an AnalyticsController and tracks
 * first-time-user (FTUE) step progress. The constructor loads completed steps from persistent
 * storage, stored as a comma-separated list of enum names. Each FTUE step is sent once and only in
 * enum order, and the updated list is written back right away. View events become opened or closed
 * calls, and Facebook events are forwarded unchanged.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class AnalyticEventListener : IEventListener
{
    private AnalyticsController _analyticsController;
    private List<FTUEStepName> _completedFTUESteps;

    public AnalyticEventListener()
    {
        bool analyticsEnabled = true;
        _analyticsController = new AnalyticsController(analyticsEnabled);
        ParseFTUEStepProgress();
    }

    public bool HandleEvent(IEvent evt)
    {
        // Always reports the event as handled, even for names that match no case.
        bool handled = true;

        switch (evt.GetName())
        {
            case "AnalyticViewEvent":
                HandleAnalyticViewEvent(evt as AnalyticViewEvent);
                break;
            case "AnalyticFTUEEvent":
                HandleAnalyticFTUEEvent(evt as AnalyticFTUEEvent);
                break;
            case "FacebookAnalyticEvent":
                _analyticsController.SendFacebookAnalytic(evt as FacebookAnalyticEvent);
                break;
            case "FacebookStandardEvent":
                _analyticsController.SendFacebookStandardEvent(evt as FacebookStandardEvent);
                break;
        }
        
        return handled;
    }

    private void HandleAnalyticViewEvent(AnalyticViewEvent analyticViewEvent)
    {
        if (analyticViewEvent.opened)
        {
            _analyticsController.SendViewOpenedEvent(analyticViewEvent.viewName);
        }
        else
        {
            _analyticsController.SendViewClosedEvent(analyticViewEvent.viewName);
        }
    }

    private void ParseFTUEStepProgress()
    {
        _completedFTUESteps = new List<FTUEStepName>();

        string storedProgress = PersistanceSystem.GetValueFor(PersistanceKey.FTUE_PROGRESS);
        bool persistNewSteps = false;

        if (!string.IsNullOrEmpty(storedProgress))
        {
            // Stored form is enum names joined by commas, as PersistFTUEStepProgress writes them,
            // e.g. "A,B" for two steps.
            string[] steps = storedProgress.Split(',');

            for (int i = 0; i < steps.Length; i++)
            {
                try
                {
                    // A name no longer in FTUEStepName throws ArgumentException and is left out of
                    // the loaded list.
                    _completedFTUESteps.Add((FTUEStepName)Enum.Parse(typeof(FTUEStepName), steps[i]));
                }
                catch (ArgumentException e)
                {
                    Debug.Log("Exception parsing old FTUE steps that no longer exist : " + e.Message);
                    persistNewSteps = true;
                }
            }

            //Some old steps were removed, delete old analytics
            if (persistNewSteps)
            {
                PersistFTUEStepProgress();
            }
        }
    }

    private void HandleAnalyticFTUEEvent(AnalyticFTUEEvent analyticEvent)
    {
        if (!_completedFTUESteps.Contains(analyticEvent.stepName))
        {
            // A step counts only if it is the first enum value (0) or its predecessor is already
            // recorded. Example: a step with value 3 is sent only once the step with value 2 is in
            // the list; otherwise the event is ignored rather than queued, so it must fire again
            // later.
            int prevStepInt = (int)analyticEvent.stepName - 1;
            if (prevStepInt == -1 || _completedFTUESteps.Contains((FTUEStepName)prevStepInt))
            {
                _analyticsController.SendFacebookAnalytic(new FacebookAnalyticEvent(
                    eventType: AnalyticNames.FTUE,
                    eventParameters: new Dictionary<string, object>()
                    {
                    { "step", analyticEvent.stepName.ToString() }
                    }
                ));

                // Recording before persisting keeps the saved list matching what was sent, and the
                // Contains check above skips any repeat of this step.
                _completedFTUESteps.Add(analyticEvent.stepName);

                PersistFTUEStepProgress();
            }
        }
    }

    private void PersistFTUEStepProgress()
    {
        StringBuilder sb = new StringBuilder();

        for (int i = 0; i < _completedFTUESteps.Count; i++)
        {
            if (i > 0)
            {
                sb.Append(",");
            }

            sb.Append(_completedFTUESteps[i].ToString());
        }

        // An empty list is stored as an empty string.
        PersistanceSystem.PersistData(PersistanceKey.FTUE_PROGRESS, sb.ToString());
    }
}

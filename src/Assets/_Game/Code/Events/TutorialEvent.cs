using System;
using Tutorials;

public class TutorialEvent : IEvent
{
    public const string NAME = "TutorialEvent";

    public readonly TutorialRequest Request;
    public readonly bool forceShow;

    // when repeatOnPlayerWait is true, the tutorial will repeat every XX seconds even if its the last step, this is useful if the last step in the pointer is often the first on a new screen  as the pointer won't be shown on a new screen without another request
    // if tutorial has an optional step, the repeat will now only apply to the last non-optional step
    public TutorialEvent(string tutorialID, TutorialParamsGenerator tutorialParams = null, Action onTutorialCompleted = null, bool forceShow = false, bool repeatOnPlayerWait = false, float repeatWaitDelay = 5f, bool repeatLastStepOnly = true)
    {
        // Every option except forceShow is bundled into the request. forceShow is passed
        // separately to RequestTutorial.
        Request = new TutorialRequest(tutorialID, tutorialParams, onTutorialCompleted, repeatOnPlayerWait, repeatWaitDelay, repeatLastStepOnly);
        this.forceShow = forceShow;
    }
    
    public string GetName()
    {
        return NAME;
    }
}

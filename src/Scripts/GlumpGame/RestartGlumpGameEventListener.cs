/*
 * RestartGlumpGameEvent carries a reset flag. The listener passes that flag to the callback it was
 * given at construction and reports every event it receives as handled.
 */
using System;

public class RestartGlumpGameEvent : IEvent
{
    public readonly bool reset;

    public RestartGlumpGameEvent(bool reset)
    {
        this.reset = reset;
    }

    public string GetName()
    {
        return this.GetType().ToString();
    }
}

public class RestartGlumpGameEventListener : IEventListener
{
    private Action<bool> _onComplete;

    public RestartGlumpGameEventListener(Action<bool> onComplete)
    {
        _onComplete = onComplete;
    }

    public bool HandleEvent(IEvent evt)
    {
        RestartGlumpGameEvent restartGlumpGameEvent = evt as RestartGlumpGameEvent;
        _onComplete(restartGlumpGameEvent.reset);
        return true;
    }
}

/*
 * Passes the amount from each happiness-increased event to a callback supplied at construction, so
 * the listener holds no game state of its own.
 */
using System;

public class HappinessIncreasedEventListener : IEventListener
{
    private Action<int> _onHappinessIncreased;

    public HappinessIncreasedEventListener(Action<int> onHappinessIncreased)
    {
        _onHappinessIncreased = onHappinessIncreased;
    }

    public bool HandleEvent(IEvent evt)
    {
        HappinessIncreasedEvent happinessEvent = evt as HappinessIncreasedEvent;
        _onHappinessIncreased(happinessEvent.amount);
        return true;
    }
}

/*
 * Carries whether to show the use or the buy spoons pop-up, with optional use and close callbacks.
 * The use callback reaches only the use variant.
 */
using System;

public class ShowSpoonsPopupEvent : IEvent
{
    public bool useSpoon;
    public Action onUsePressed;
    public Action onClosedPressed;

    public ShowSpoonsPopupEvent(bool useSpoon, Action onUsePressed = null, Action onClosedPressed = null)
    {
        this.useSpoon = useSpoon;    //if false, then buy
        this.onUsePressed = onUsePressed;
        this.onClosedPressed = onClosedPressed;
    }
    public string GetName()
    {
        return this.GetType().ToString();
    }
}

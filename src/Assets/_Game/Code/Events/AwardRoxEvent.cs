using System;

/// <summary>
/// Gives the player rox; source names what earned them (for analytics). showAwardView shows the rox award
/// animation, updateCounter moves the rox counter, onComplete runs once the award is done.
/// </summary>
public class AwardRoxEvent : IEvent
{
    public readonly int amount;
    public readonly string source;
    public readonly bool showAwardView;
    public readonly bool updateCounter;
    public readonly Action onComplete;

    public AwardRoxEvent(int amount, string source, bool showAwardView = true, bool updateCounter = true, Action onComplete = null)
    {
        this.amount = amount;
        this.source = source;
        this.showAwardView = showAwardView;
        this.updateCounter = updateCounter;
        this.onComplete = onComplete;
    }

    public string GetName()
    {
        return this.GetType().ToString();
    }
}

using System;

/// <summary>
/// Gives the player monstars; source names what earned them (for analytics), onComplete runs once they are awarded.
/// </summary>
public class AwardMonstarEvent : IEvent
{
    public readonly int amount;
    public readonly string source;
    public readonly Action onComplete;

    public AwardMonstarEvent(int amount, string source, Action onComplete)
    {
        this.amount = amount;
        this.source = source;
        this.onComplete = onComplete;
    }

    public string GetName()
    {
        return this.GetType().ToString();
    }
}

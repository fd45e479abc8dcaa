/// <summary>
/// Event carrying a happiness increase amount; GetName returns its runtime type's name.
/// </summary>
public class HappinessIncreasedEvent : IEvent
{
    public readonly int amount;

    public HappinessIncreasedEvent(int amount)
    {
        this.amount = amount;
    }

    public string GetName()
    {
        return this.GetType().ToString();
    }
}

/// <summary>
/// Data-free signal whose fixed NAME makes the tutorial listener stop tutorial repeating.
/// </summary>
public class EndCurrentRepeatingTutorialEvent : IEvent
{
    public const string NAME = "EndCurrentRepeatingTutorialEvent";

    public string GetName()
    {
        return NAME;
    }
}

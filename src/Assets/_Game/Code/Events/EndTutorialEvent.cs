/// <summary>
/// Data-free signal whose fixed NAME makes the tutorial listener force-end the tutorial.
/// </summary>
public class EndTutorialEvent : IEvent
{
    public const string NAME = "EndTutorialEvent";

    public string GetName()
    {
        return NAME;
    }
}

/// <summary>
/// Data-free signal whose fixed NAME makes the tutorial listener clear active tutorials.
/// </summary>
public class ClearTutorialEvent : IEvent
{
    public const string NAME = "ClearTutorialEvent";

    public string GetName()
    {
        return NAME;
    }
}

/// <summary>
/// Event carrying no data, only its NAME, asking for looping effects to stop.
/// </summary>
public class StopLoopingSfxEvent : IEvent
{
    public const string NAME = "StopLoopingSfxEvent";

    public string GetName()
    {
        return NAME;
    }
}

/// <summary>
/// Event with no payload, identified only by the NAME that GetName returns.
/// </summary>
public class LoadingCompleteEvent : IEvent
{
    public const string NAME = "LoadingComplete";
    
    public string GetName()
    {
        return LoadingCompleteEvent.NAME;
    }
}

/// <summary>
/// Asks the video listener to stop the full-screen video, and to force the stop when force is true.
/// </summary>
public class StopFullScreenVideoEvent : IEvent
{
    public const string NAME = "StopFullScreenVideoEvent";
    public readonly bool force;

    public StopFullScreenVideoEvent(bool force = false)
    {
        this.force = force;
    }

    public string GetName()
    {
        return NAME;
    }
}

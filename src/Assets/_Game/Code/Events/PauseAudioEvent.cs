public class PauseAudioEvent : IEvent
{
    public const string NAME = "PauseAudioEvent";

    public readonly bool paused;

    public PauseAudioEvent(bool paused)
    {
        this.paused = paused;
    }

    public string GetName()
    {
        return NAME;
    }
}

/// <summary>
/// Event carrying one flag, whether a video is playing; GetName returns the NAME constant string.
/// </summary>
public class VideoAudioHandlerEvent : IEvent
{
    public const string NAME = "VideoAudioHandlerEvent";

    public readonly bool isVideoPlaying;

    public VideoAudioHandlerEvent(bool isVideoPlaying)
    {
        this.isVideoPlaying = isVideoPlaying;
    }

    public string GetName()
    {
        return NAME;
    }
}

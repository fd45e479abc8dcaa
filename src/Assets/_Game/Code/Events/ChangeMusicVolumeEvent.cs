/// <summary>
/// Event carrying a target music volume and a fade speed; GetName returns the fixed NAME constant.
/// </summary>
public class ChangeMusicVolumeEvent : IEvent
{
    public const string NAME = "ChangeMusicVolumeEvent";

    public readonly float volume;
    public readonly float fadeSpeed;

    public ChangeMusicVolumeEvent(float volume, float fadeSpeed)
    {
        this.volume = volume;
        this.fadeSpeed = fadeSpeed;
    }

    public string GetName()
    {
        return NAME;
    }
}

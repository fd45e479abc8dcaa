public class MuteAudioEvent : IEvent
{
    public const string NAME = "MuteAudioEvent";

    // true when the setting is on (PersistanceKey.MUSIC_ON / SFX_ON == "1"), i.e. the group is heard
    public readonly bool musicOn;
    public readonly bool sfxOn;

    public MuteAudioEvent(bool musicOn, bool sfxOn)
    {
        this.musicOn = musicOn;
        this.sfxOn = sfxOn;
    }

    public string GetName()
    {
        return NAME;
    }
}

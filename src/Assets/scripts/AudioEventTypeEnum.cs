/// <summary>
/// Kinds of sound a PlayAudioEvent carries, such as music or SFX.
/// </summary>
public enum AudioEventTypeEnum
{
    BUTTON,
    MUFFLED_SFX,
    MUSIC,
    MUSIC_ONCE,
    SFX,
    VOICE_OVER
}

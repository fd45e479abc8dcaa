/// <summary>
/// Keys that EnumeratedAudioClip entries pair with clip names to load.
/// </summary>
public enum AudioClipEnum
{
    NONE,
    BUTTON,
    BUTTON_PRESS_GENERIC,
    BUTTON_PRESS_SECONDARY,
    CUSTOM
}

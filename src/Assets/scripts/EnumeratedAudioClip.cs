using System;

/// <summary>
/// One entry of AudioManager's clip list: the clip that AudioClipEnum names, loaded by name from the shared_base bundle.
/// </summary>
[Serializable]
public class EnumeratedAudioClip
{
    public AudioClipEnum clipEnum;
    public string audioClipName;
}

/*
 * Asks for a sound of an AudioEventTypeEnum at a volume that defaults to 1, given either as an
 * AudioClip or as an AudioClipEnum.
 */
using UnityEngine;

public class PlayAudioEvent : IEvent
{
    public const string NAME = "PlayAudioEvent";

    public readonly AudioEventTypeEnum audioEventType;
    public readonly AudioClip audioClip;
    // CUSTOM when the event carries its own AudioClip (as AudioButton's m_audioClip)
    public readonly AudioClipEnum audioClipEnum;
    public readonly float volume;

    public PlayAudioEvent(AudioEventTypeEnum audioEventType, AudioClip audioClip, float volume = 1f)
    {
        this.audioEventType = audioEventType;
        this.audioClip = audioClip;
        this.audioClipEnum = AudioClipEnum.CUSTOM;
        this.volume = volume;
    }

    public PlayAudioEvent(AudioEventTypeEnum audioEventType, AudioClipEnum audioClipEnum, float volume = 1f)
    {
        this.audioEventType = audioEventType;
        // The enum form leaves audioClip null, so a null clip with any audioClipEnum other than
        // CUSTOM marks an event built this way.
        this.audioClip = null;
        this.audioClipEnum = audioClipEnum;
        this.volume = volume;
    }

    public string GetName()
    {
        return NAME;
    }
}

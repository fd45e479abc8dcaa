/*
 * Event carrying a clip to play as a looping sound effect and its volume, which has no default.
 */
using UnityEngine;

public class PlayLoopingSfxEvent : IEvent
{
    public const string NAME = "PlayLoopingSfxEvent";

    public readonly AudioClip audioClip;
    public readonly float volume;

    public PlayLoopingSfxEvent(AudioClip audioClip, float volume)
    {
        this.audioClip = audioClip;
        this.volume = volume;
    }

    public string GetName()
    {
        return NAME;
    }
}

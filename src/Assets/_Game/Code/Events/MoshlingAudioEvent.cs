/*
 * Asks for a moshling sound, either as a ready AudioClip or as a MoshlingAudioClipEnum value;
 * usesClipEnum tells which of the two was given.
 */
using UnityEngine;

public class MoshlingAudioEvent : IEvent
{
    public const string NAME = "MoshlingAudioEvent";

    public readonly AudioClip audioClip;
    public readonly MoshlingAudioClipEnum moshlingClip;
    /// <summary>
    /// Each constructor sets only one field, so the other keeps its default: a null clip or the
    /// enum's zero value.
    /// </summary>
    public readonly bool usesClipEnum;

    public MoshlingAudioEvent(AudioClip audioClip)
    {
        this.audioClip = audioClip;
        this.usesClipEnum = false;
    }

    public MoshlingAudioEvent(MoshlingAudioClipEnum moshlingClip)
    {
        this.moshlingClip = moshlingClip;
        this.usesClipEnum = true;
    }

    public string GetName()
    {
        return NAME;
    }
}

using System;

/// <summary>
/// How many variants of a moshling sound the shared_audio_moshling bundle holds ("Giggle1" … "Giggle" + numberOfAudioFiles).
/// </summary>
[Serializable]
public class MoshlingAudioClipCount
{
    public MoshlingAudioClipEnum moshlingClip;
    public int numberOfAudioFiles;
}

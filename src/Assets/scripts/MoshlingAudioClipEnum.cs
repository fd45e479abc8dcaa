/// <summary>
/// The moshling sounds whose variant count MoshlingAudioClipCount gives.
/// </summary>
public enum MoshlingAudioClipEnum
{
    Cheer,
    Eating,
    Gasp,
    Giggle,
    Groan,
    Hello,
    Hungry,
    Ooh
}

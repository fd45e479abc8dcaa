/// <summary>
/// Moods a moshling can be in, from SAD to EXCITED.
/// </summary>
public enum MoshlingMood
{
    SAD,
    HUNGRY,
    OK,
    HAPPY,
    EXCITED
}

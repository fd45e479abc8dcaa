/// <summary>
/// What a moshling currently needs, or NONE.
/// </summary>
public enum MoshlingNeed
{
    NONE,
    HUNGRY,
    DIRTY
}

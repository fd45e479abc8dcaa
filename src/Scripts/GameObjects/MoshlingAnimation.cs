/// <summary>
/// The four animations a moshling can be given.
/// </summary>
public enum MoshlingAnimation
{
    IDLE,
    TAP,
    LEFT,
    RIGHT
}

/// <summary>
/// Where a moshling came from; MoshlingInfo starts at UNKNOWN until SetSource.
/// </summary>
public enum MoshlingSource
{
    UNKNOWN,
    EGG,
    BOOK,
    TV
}

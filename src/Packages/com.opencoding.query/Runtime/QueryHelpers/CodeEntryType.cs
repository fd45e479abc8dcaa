/// <summary>
/// CUSTOM_MOSHLING has the value 0 and ONE_USE_CARD has the value 1, by declaration order.
/// </summary>
public enum CodeEntryType
{
    CUSTOM_MOSHLING,
    ONE_USE_CARD
}

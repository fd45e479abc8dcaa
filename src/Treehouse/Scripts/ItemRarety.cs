/// <summary>
/// Five values, COMMON to LOCKED, numbered 0 to 4 in order.
/// </summary>
public enum ItemRarety
{
    COMMON,
    UNCOMMON,
    RARE,
    UTLRA_RARE,
    LOCKED
}

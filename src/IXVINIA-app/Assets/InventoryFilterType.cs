/// <summary>
/// How an InventoryFilter narrows a tab: to the items whose ids its parameter lists (SPECIFIC_IDS; ID_VALUE is the
/// name the Twistmas tree gives the same filter), or to the items the player holds more than one of (MULTIPLES_ONLY).
/// </summary>
public enum InventoryFilterType
{
    MULTIPLES_ONLY,
    SPECIFIC_IDS,
    ID_VALUE = SPECIFIC_IDS
}

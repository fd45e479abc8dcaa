/// <summary>
/// A serializable record of one shop item. It holds the id, fixed or rising cost, item type, buy
/// and pay limits, season flag, maximum amount and unlock level.
/// </summary>
[System.Serializable()]
public struct ShopItemData
{
    public int id;
    public string name_EditorOnly;
    public int cost;
    public bool variableCost;
    public int baseCost;
    public int costIncreaseAmount;
    public ItemType itemType;
    public bool buyOnceOnly;
    public bool payOnceOnly;
    public bool inSeason;
    public int maxAmount;
    public int monstarUnlockLevel;
};

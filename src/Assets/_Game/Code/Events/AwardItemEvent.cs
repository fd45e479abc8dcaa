/// <summary>
/// Gives the player an item of the library (a prize, a gift, a minigame's reward): it goes into the inventory.
/// </summary>
public class AwardItemEvent : IEvent
{
    public const string NAME = "AwardItemEvent";

    public readonly ItemType itemType;
    public readonly int itemID;

    public AwardItemEvent(ItemType itemType, int itemID)
    {
        this.itemType = itemType;
        this.itemID = itemID;
    }

    public string GetName()
    {
        return NAME;
    }
}

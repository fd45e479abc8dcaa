/// <summary>
/// Carries one redemption outcome: a status and at most one item. AddItem overwrites the item and
/// sets the status to SUCCESS, so a later call replaces an earlier one.
/// </summary>
public class RedemptionResult
{
    public ItemType itemType { get; private set; }
    public int itemID { get; private set; }
    public int itemQuantity { get; private set; }
    public RedemptionStatus status;

    public RedemptionResult() { }

    public void AddItem(ItemType itemType, int itemID, int itemQuantity)
    {
        this.itemType = itemType;
        this.itemID = itemID;
        this.itemQuantity = itemQuantity;
        this.status = RedemptionStatus.SUCCESS;
    }
}

/// <summary>
/// Adds each AwardItemEvent's item, by type and ID, to the inventory model passed in, and reports
/// every event as handled.
/// </summary>
public class AwardItemEventListener : IEventListener
{
    private InventoryModel _inventoryModel;

    public AwardItemEventListener(InventoryModel inventoryModel)
    {
        _inventoryModel = inventoryModel;
    }

    public bool HandleEvent(IEvent evt)
    {
        AwardItemEvent awardItemEvent = evt as AwardItemEvent;

        _inventoryModel.AddItem(awardItemEvent.itemType, awardItemEvent.itemID);

        return true;
    }
}

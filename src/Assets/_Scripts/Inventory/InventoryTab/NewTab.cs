/*
 * Tab for newly obtained items. It never applies the filter settings and takes its list directly
 * from the inventory model. Each GetItemHandler call creates a new handler.
 */
using System.Collections.Generic;

public class NewTab : InventoryTab {
    public override void init(InventoryModel itemInventory, InventoryFilter inventoryFilter) {
        base.init(itemInventory, inventoryFilter);
        _inventoryType = InventoryType.NEW;
    }

    public override IInventoryItemHandler GetItemHandler() { return new NewInventoryItemHandler(_itemInventory); }

    public override List<ItemModel> GetInventory() { return _itemInventory.GetNewTabItemList(); }
}

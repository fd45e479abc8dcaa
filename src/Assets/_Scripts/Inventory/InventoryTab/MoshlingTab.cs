/*
 * Tab for moshlings. init keys it to InventoryType.MOSHLINGS. GetInventory returns a filtered copy
 * of the moshling category when the filter settings hold an entry for that type. Otherwise it
 * returns the model's own moshling list. Each GetItemHandler call builds a new handler.
 */
using System.Collections.Generic;

public class MoshlingTab : InventoryTab {
    public override void init(InventoryModel itemInventory, InventoryFilter inventoryFilter) {
        base.init(itemInventory, inventoryFilter);
        _inventoryType = InventoryType.MOSHLINGS;
    }

    public override IInventoryItemHandler GetItemHandler() { return new MoshlingInventoryItemHandler(_itemInventory); }

    public override List<ItemModel> GetInventory() {
        List<ItemModel> items;
        if (_inventoryFilter.HasFilterFor(_inventoryType)) {
            items = Filter(ItemType.MOSHLING, _inventoryFilter.GetFilterType(_inventoryType), _inventoryFilter.GetFilterParam(_inventoryType));
        }
        else {
            items = _itemInventory.items[ItemType.MOSHLING];
        }
        return items;
    }
}

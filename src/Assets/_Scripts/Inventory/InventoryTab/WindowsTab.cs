/*
 * Tab for window decorations. init keys it to InventoryType.WINDOWS, and the items come from the
 * DECORATION_WINDOW category. When filter settings exist for that type, a newly filtered list is
 * returned. Otherwise the model's list is returned directly. Each GetItemHandler call builds a new
 * handler.
 */
using System.Collections.Generic;

public class WindowsTab : InventoryTab {
    public override void init(InventoryModel itemInventory, InventoryFilter inventoryFilter) {
        base.init(itemInventory, inventoryFilter);
        _inventoryType = InventoryType.WINDOWS;
    }

    public override IInventoryItemHandler GetItemHandler() { return new WindowsInventoryItemHandler(_itemInventory); }

    public override List<ItemModel> GetInventory() {
        List<ItemModel> items;
        if (_inventoryFilter.HasFilterFor(_inventoryType)) {
            items = Filter(ItemType.DECORATION_WINDOW, _inventoryFilter.GetFilterType(_inventoryType), _inventoryFilter.GetFilterParam(_inventoryType));
        }
        else {
            items = _itemInventory.items[ItemType.DECORATION_WINDOW];
        }
        return items;
    }
}

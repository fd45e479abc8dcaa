/*
 * Tab for wall decorations. init keys it to InventoryType.WALLPAPERS, and the items come from the
 * DECORATION_WALL category. A filter entry for the tab type yields a newly filtered list.
 * Otherwise the model's own list is returned. Each GetItemHandler call builds a new handler.
 */
using System.Collections.Generic;

public class WallpapersTab : InventoryTab {
    public override void init(InventoryModel itemInventory, InventoryFilter inventoryFilter) {
        base.init(itemInventory, inventoryFilter);
        _inventoryType = InventoryType.WALLPAPERS;
    }

    public override IInventoryItemHandler GetItemHandler() { return new WallpapersInventoryItemHandler(_itemInventory); }

    public override List<ItemModel> GetInventory() {
        List<ItemModel> items;
        if (_inventoryFilter.HasFilterFor(_inventoryType)) {
            items = Filter(ItemType.DECORATION_WALL, _inventoryFilter.GetFilterType(_inventoryType), _inventoryFilter.GetFilterParam(_inventoryType));
        }
        else {
            items = _itemInventory.items[ItemType.DECORATION_WALL];
        }
        return items;
    }
}

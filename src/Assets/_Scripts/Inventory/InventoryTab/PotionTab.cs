/*
 * Tab for potions. init keys it to InventoryType.POTIONS. When a filter entry exists for that
 * type, GetInventory returns a newly filtered potion list. Otherwise it returns the model's potion
 * list itself. A fresh handler is created on every GetItemHandler call.
 */
using System.Collections.Generic;

public class PotionTab : InventoryTab {
    public override void init(InventoryModel itemInventory, InventoryFilter inventoryFilter) {
        base.init(itemInventory, inventoryFilter);
        _inventoryType = InventoryType.POTIONS;
    }

    public override IInventoryItemHandler GetItemHandler() { return new PotionInventoryItemHandler(_itemInventory); }

    public override List<ItemModel> GetInventory() {
        List<ItemModel> items;
        if (_inventoryFilter.HasFilterFor(_inventoryType)) {
            items = Filter(ItemType.POTION, _inventoryFilter.GetFilterType(_inventoryType), _inventoryFilter.GetFilterParam(_inventoryType));
        }
        else {
            items = _itemInventory.items[ItemType.POTION];
        }
        return items;
    }
}

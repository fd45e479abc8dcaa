/*
 * Inventory tab for furniture. It tags itself FURNITURE, supplies a FurnitureInventoryItemHandler
 * and lists FURNITURE items, filtered when the shared filter has an entry for this tab.
 */
using System.Collections.Generic;

public class FurnitureTab : InventoryTab
    {
        public override void init(InventoryModel itemInventory, InventoryFilter inventoryFilter)
        {
            base.init(itemInventory, inventoryFilter);
            // Set after base.init, so this value wins over anything base.init assigns.
            _inventoryType = global::InventoryType.FURNITURE;
        }

        public override IInventoryItemHandler GetItemHandler()
        {
            return new FurnitureInventoryItemHandler(_itemInventory);
        }

        public override List<ItemModel> GetInventory()
        {
            List<ItemModel> returnValue;
            if (_inventoryFilter.HasFilterFor(_inventoryType))
            {
                returnValue = Filter(ItemType.FURNITURE,
                    _inventoryFilter.GetFilterType(_inventoryType),
                    _inventoryFilter.GetFilterParam(_inventoryType));
            }
            else
            {
                // Without a filter for this tab, every FURNITURE item in the model is listed.
                returnValue = _itemInventory.items[ItemType.FURNITURE];
            }

            return returnValue;
        }
    }

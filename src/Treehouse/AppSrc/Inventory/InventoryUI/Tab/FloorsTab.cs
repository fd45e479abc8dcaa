/*
 * Inventory tab for floor decorations. It tags itself FLOORS, supplies a
 * FloorsInventoryItemHandler and lists DECORATION_FLOOR items, filtered when the shared filter has
 * an entry for FLOORS.
 */
using System.Collections.Generic;

public class FloorsTab : InventoryTab
    {
        public override void init(InventoryModel itemInventory, InventoryFilter inventoryFilter)
        {
            base.init(itemInventory, inventoryFilter);
            // Set after base.init, so this value wins over anything base.init assigns.
            _inventoryType = global::InventoryType.FLOORS;
        }

        public override IInventoryItemHandler GetItemHandler()
        {
            return new FloorsInventoryItemHandler(_itemInventory);
        }
        
        public override List<ItemModel> GetInventory()
        {
            List<ItemModel> returnValue;
            if (_inventoryFilter.HasFilterFor(_inventoryType))
            {
                returnValue = Filter(ItemType.DECORATION_FLOOR,
                    _inventoryFilter.GetFilterType(_inventoryType),
                    _inventoryFilter.GetFilterParam(_inventoryType));
            }
            else
            {
                // Without a filter for this tab, every DECORATION_FLOOR item in the model is
                // listed.
                returnValue = _itemInventory.items[ItemType.DECORATION_FLOOR];
            }

            return returnValue;
        }
    }

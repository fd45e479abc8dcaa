/*
 * Inventory tab for food. It tags itself FOOD, supplies a FoodInventoryItemHandler and lists FOOD
 * items, filtered when the shared filter has an entry for the FOOD tab.
 */
using System.Collections.Generic;

public class FoodTab : InventoryTab
    {
        public override void init(InventoryModel itemInventory, InventoryFilter inventoryFilter)
        {
            base.init(itemInventory, inventoryFilter);
            // Set after base.init, so this value wins over anything base.init assigns.
            _inventoryType = global::InventoryType.FOOD;
        }

        public override IInventoryItemHandler GetItemHandler()
        {
            return new FoodInventoryItemHandler(_itemInventory);
        }

        public override List<ItemModel> GetInventory()
        {
            List<ItemModel> returnValue;
            if (_inventoryFilter.HasFilterFor(_inventoryType))
            {
                returnValue = Filter(ItemType.FOOD,
                    _inventoryFilter.GetFilterType(_inventoryType),
                    _inventoryFilter.GetFilterParam(_inventoryType));
            }
            else
            {
                // Without a filter for this tab, every FOOD item in the model is listed.
                returnValue = _itemInventory.items[ItemType.FOOD];
            }

            return returnValue;
        }
    }

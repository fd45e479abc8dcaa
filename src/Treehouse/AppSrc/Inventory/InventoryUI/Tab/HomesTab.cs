/*
 * Inventory tab for home colours. It tags itself HOMES, supplies a HomesInventoryItemHandler and
 * lists HOME_UPGRADE_COLOUR items, filtered when the shared filter has an entry for HOMES.
 */
using System.Collections.Generic;

public class HomesTab : InventoryTab
    {
        public override void init(InventoryModel itemInventory, InventoryFilter inventoryFilter)
        {
            base.init(itemInventory, inventoryFilter);
            // Set after base.init, so this value wins over anything base.init assigns.
            _inventoryType = global::InventoryType.HOMES;
        }

        public override IInventoryItemHandler GetItemHandler()
        {
            return new HomesInventoryItemHandler(_itemInventory);
        }

        public override List<ItemModel> GetInventory()
        {
            List<ItemModel> returnValue;
            if (_inventoryFilter.HasFilterFor(_inventoryType))
            {
                returnValue = Filter(ItemType.HOME_UPGRADE_COLOUR,
                    _inventoryFilter.GetFilterType(_inventoryType),
                    _inventoryFilter.GetFilterParam(_inventoryType));
            }
            else
            {
                // Without a filter for this tab, every HOME_UPGRADE_COLOUR item in the model is
                // listed.
                returnValue = _itemInventory.items[ItemType.HOME_UPGRADE_COLOUR];
            }

            return returnValue;
        }
    }

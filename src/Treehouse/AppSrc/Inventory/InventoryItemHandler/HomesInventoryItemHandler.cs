/*
 * Equipping a home colour skips the base decoration event. Instead it persists the item ID under
 * EQUIPPED_HOME_COLOUR, sends a HOMES analytic, destroys the moved view and the icon, and loads
 * the Treehouse play area.
 */
using UnityEngine;

public class HomesInventoryItemHandler : DecorationInventoryItemHandler
    {
        public HomesInventoryItemHandler(InventoryModel itemInventory) : base(itemInventory)
        {
        }
        
        protected override void PlaceDecoration(InventoryItemIconView itemView)
        {
            ItemModel itemModel = itemView.itemModel;
            PersistanceSystem.PersistData(
                PersistanceKey.EQUIPPED_HOME_COLOUR, itemModel.itemID.ToString());
            Singleton<EventManager>.Instance.TriggerEvent(new InventoryItemUsedAnalyticEvent(InventoryType.HOMES, itemView.itemModel.name, _dragged));

            Object.Destroy(_draggableItemView.gameObject);
            Object.Destroy(itemView.gameObject);
            Singleton<EventManager>.Instance.TriggerEvent(new LoadPlayAreaEvent("Treehouse"));
        }
    }

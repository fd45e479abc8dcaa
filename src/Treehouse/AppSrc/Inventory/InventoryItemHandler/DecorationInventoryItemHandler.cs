/*
 * Handles decoration icons by replacing the room's current decoration of the item's type instead
 * of dropping a new object into the room. Releasing a dragged icon outside the inventory panel, or
 * tapping it, calls PlaceDecoration. PlaceDecoration raises a ChangeDecorationEvent with the
 * item's type, ID, icon sprite, full-window flag and a callback, then destroys the moved icon. The
 * callback receives the previously equipped ID, un-greys the placeholder and, if that ID differs,
 * hands the previous item back to the inventory view. Releasing over the panel snaps the icon
 * back.
 */
using System.Collections.Generic;
using UnityEngine.UI;

public class DecorationInventoryItemHandler : InventoryItemHandler
    {
        public DecorationInventoryItemHandler(InventoryModel itemInventory) : base(itemInventory)
        {
        }

        public override void Setup(InventoryView inventoryView, List<ItemModel> inventoryItems)
        {
            base.Setup(inventoryView, inventoryItems);
        }

        public override void OnStartDrag(InventoryItemIconView itemView)
        {
            base.OnStartDrag(itemView);
        }

        public override void OnStopDrag(InventoryItemIconView itemView)
        {
            base.OnStopDrag(itemView);

            // The base call has already stripped the icon's listeners, so both branches end the
            // drag.
            if (!_inventoryView.IsMouseOverInventory())
            {
                PlaceDecoration(itemView);
            }
            else
            {
                SnapBack();
            }
        }

        public override void OnTap(InventoryItemIconView itemView)
        {
            base.OnTap(itemView);
            PlaceDecoration(itemView);
        }

        protected virtual void PlaceDecoration(InventoryItemIconView itemView)
        {
            ItemModel itemModel = itemView.itemModel;
            Singleton<EventManager>.Instance.TriggerEvent(
                new ChangeDecorationEvent(
                    itemModel.type, itemModel.itemID, 
                    itemView.GetComponent<Image>().sprite, 
                    itemModel.fullWindow, 
                    (int previousDecorationID) => 
                    {
                        OnDecorationSwappedCallback(previousDecorationID);
                    }));
            UnityEngine.Object.Destroy(itemView.gameObject);
        }

        /// <summary>
        /// Re-equipping the decoration already in place gives a matching ID, so no item is swapped
        /// back in that case.
        /// </summary>
        private void OnDecorationSwappedCallback(int previousDecorationID)
        {
            _inventoryItemIconViewDuplicate.RestoreIconColor();
            ItemModel currentItemModel = _inventoryItemIconViewDuplicate.itemModel;
            ItemModel previousItemModel = _itemInventory.GetItemModel(currentItemModel.type, previousDecorationID);
            if (currentItemModel.itemID != previousItemModel.itemID)
            {
                _inventoryView.ConsumeItemAndAutoReturn(_inventoryItemIconViewDuplicate, previousItemModel);
            }
        }
    }

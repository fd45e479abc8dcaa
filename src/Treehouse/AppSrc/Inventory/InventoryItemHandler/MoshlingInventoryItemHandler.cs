/*
 * Handles moshling icons, which place a creature in the room. It bypasses the base LoadItem, so
 * items are not added to the known list, and each icon gets a thumbnail and its quantity from the
 * inventory model. Drags and taps are ignored on icons that cannot be tapped. Releasing outside
 * the panel, or tapping, destroys the icon and raises PlaceMoshlingInRoomEvent; its callback
 * consumes the greyed placeholder. Releasing over the panel returns the icon and un-greys the
 * placeholder. Moshlings removed from the room arrive through RemovedMoshlingFromRoomEvent,
 * subscribed in Setup and detached in Destroy.
 */
using System.Collections.Generic;
using UnityEngine;

public class MoshlingInventoryItemHandler : InventoryItemHandler, IEventListener
    {
        private Vector2 _returnPosition;

        public MoshlingInventoryItemHandler(InventoryModel itemInventory) : base(itemInventory)
        {
        }

        public override void Setup(InventoryView inventoryView, List<ItemModel> inventoryItems)
        {
            // Base Setup is not called; setting the view is all it does.
            _inventoryView = inventoryView;
            Singleton<EventManager>.Instance.AddListener(this, typeof(RemovedMoshlingFromRoomEvent).ToString());
        }

        public override void Destroy()
        {
            Singleton<EventManager>.Instance.DetachListener(this, typeof(RemovedMoshlingFromRoomEvent).ToString());
        }

        public bool HandleEvent(IEvent evt)
        {
            RemovedMoshlingFromRoomEvent removedEvent = (RemovedMoshlingFromRoomEvent)evt;
            ReturnMoshlingToInventory(removedEvent);
            return true;
        }

        public override void LoadItem(ItemModel itemModel, InventoryItemIconView itemView)
        {
            // Throws InvalidCastException for any item that is not a MoshlingItemModel.
            MoshlingItemModel moshlingItemModel = (MoshlingItemModel)itemModel;
            MoshlingModel moshlingModel = moshlingItemModel.moshlingModel;
            itemView.Setup(itemModel, MoshlingLoader.GetThumbnail(moshlingModel.moshlingInfo.filename), _itemInventory.ItemQuantity(itemModel), _inventoryView);
            itemView.onStartDrag.AddListener(delegate { OnStartDrag(itemView); });
            itemView.onStopDrag.AddListener(delegate { OnStopDrag(itemView); });
            itemView.onTap.AddListener(delegate { OnTap(itemView); });
        }

        public override void OnStartDrag(InventoryItemIconView itemView)
        {
            if (!itemView.canBeTapped)
            {
                return;
            }
            // A world position, unlike the anchored position stored by the base class. It is used
            // to put the icon back and is sent with the placement event.
            _returnPosition = itemView.transform.position;
            _dragged = true;
            CreateInventoryItemDuplicate(itemView);
        }

        public override void OnStopDrag(InventoryItemIconView itemView)
        {
            base.OnStopDrag(itemView);
            if (!_inventoryView.IsMouseOverInventory())
            {
                PlaceMoshlingInRoom(itemView, itemView.transform.position, true);
            }
            else
            {
                // The icon is moved back and then destroyed at once; the ungreyed placeholder
                // stays in the slot.
                itemView.transform.position = _returnPosition;
                _inventoryItemIconViewDuplicate.RestoreIconColor();
                Object.Destroy(itemView.gameObject);
            }
        }

        public override void OnTap(InventoryItemIconView itemView)
        {
            if (!itemView.canBeTapped)
            {
                return;
            }
            CreateInventoryItemDuplicate(itemView);
            _dragged = false;
            // A tap has no drop point, so a zero position is sent.
            PlaceMoshlingInRoom(itemView, Vector2.zero, true);
        }

        private void PlaceMoshlingInRoom(InventoryItemIconView itemView, Vector3 dropPosition, bool dragged)
        {
            ItemModel itemModel = itemView.itemModel;
            Object.Destroy(itemView.gameObject);
            Singleton<EventManager>.Instance.TriggerEvent(new PlaceMoshlingInRoomEvent(itemModel.itemID, dropPosition, _returnPosition, HandleMoshlingPlaced));
            Singleton<EventManager>.Instance.TriggerEvent(new InventoryItemUsedAnalyticEvent(InventoryType.MOSHLINGS, itemModel.name, dragged));
        }

        /// <summary>
        /// Runs when the room reports the moshling placed, consuming the placeholder left in the
        /// grid.
        /// </summary>
        private void HandleMoshlingPlaced(ItemModel replacementMoshlingItemModel)
        {
            _inventoryView.ConsumeItem(_inventoryItemIconViewDuplicate);
        }

        private void ReturnMoshlingToInventory(RemovedMoshlingFromRoomEvent removedEvent)
        {
            _inventoryView.ReturnItem(removedEvent.itemModel);
            // Passing true records the method as DRAG in this analytic.
            FireMoshlingReturnedAnalytic(removedEvent.itemModel.itemID, true);
        }

        private void FireMoshlingReturnedAnalytic(int itemID, bool dragged)
        {
            Singleton<EventManager>.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.INVENTORY_ITEM_CONSUMED, new Dictionary<string, object>
            {
                {"inventory_type", InventoryType.MOSHLINGS.ToString()},
                {"item_id", itemID},
                {"method", dragged? "DRAG" : "AUTO"}
            }));
        }
    }

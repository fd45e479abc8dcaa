/*
 * Handles furniture icons, which are placed into the room during the drag rather than on release.
 * When a drag update finds the pointer outside the inventory panel, it minimizes the inventory and
 * raises an ItemUsedEvent whose callback reports success or a refusal. On release, the icon snaps
 * back if it never left the panel or the room refused it. From Setup until Destroy it also listens
 * for ReturnFurnitureToInventoryEvent. That event removes the room object and returns its item to
 * the panel, deferred until any tab change has finished.
 */
using System.Collections.Generic;
using UnityEngine;

public class FurnitureInventoryItemHandler : InventoryItemHandler, IEventListener
    {
        /// <summary>
        /// Set by the placement callback: true after a refusal, false after a success. OnStopDrag
        /// reads it to decide whether to snap back.
        /// </summary>
        private bool _roomFull;
        /// <summary>
        /// A pending return is held here between ReturnItemToInventory and
        /// PlaceReturnedItemToInventory, which may run later, once the tab has loaded.
        /// </summary>
        private TreehouseRoomItem _returnedRoomItem;
        private ItemModel _returnedItemModel;
        /// <summary>
        /// Reset at each drag start; only a drag update outside the panel sets it.
        /// </summary>
        private bool _didItemGoOverInventory;

        public FurnitureInventoryItemHandler(InventoryModel itemInventory) : base(itemInventory)
        {
        }

        public override void Setup(InventoryView inventoryView, List<ItemModel> inventoryItems)
        {
            base.Setup(inventoryView, inventoryItems);
            Singleton<EventManager>.Instance.AddListener(this, typeof(ReturnFurnitureToInventoryEvent).ToString());
        }

        protected override void AddListeners(InventoryItemIconView itemView)
        {
            base.AddListeners(itemView);
            itemView.onUpdateDrag.AddListener(delegate { OnDragUpdate(itemView); });
        }

        public override void OnStartDrag(InventoryItemIconView itemView)
        {
            base.OnStartDrag(itemView);
            _didItemGoOverInventory = false;
        }
        
        /// <summary>
        /// This runs on every drag update while the pointer is outside the panel, not only the
        /// first, so the events are raised each time.
        /// </summary>
        public void OnDragUpdate(InventoryItemIconView itemView)
        {
            if (!_inventoryView.IsMouseOverInventory())
            {
                _didItemGoOverInventory = true;
                Singleton<EventManager>.Instance.TriggerEvent(new ChangeMinimizeEvent(true, true));
                TriggerHandlerEvent(itemView);
            }
        }

        public override void OnStopDrag(InventoryItemIconView itemView)
        {
            base.OnStopDrag(itemView);
            if (_roomFull || !_didItemGoOverInventory)
            {
                SnapBack();
            }
        }
        
        protected override void TriggerHandlerEvent(InventoryItemIconView itemView)
        {
            Singleton<EventManager>.Instance.TriggerEvent(new ItemUsedEvent(itemView, ItemType.FURNITURE, _dragged, OnReleasedCallback));

        }
        
        private void OnReleasedCallback(bool success)
        {
            if (success)
            {
                _roomFull = false;
                _inventoryView.ConsumeItem(_inventoryItemIconViewDuplicate);
                
                Singleton<EventManager>.Instance.TriggerEvent(
                    new InventoryItemUsedAnalyticEvent(InventoryType.FURNITURE,
                        _inventoryItemIconViewDuplicate.itemModel.name,
                        _dragged));
            }
            else
            {
                // On refusal the moved icon is destroyed here and the placeholder un-greyed, so
                // the item stays in the inventory.
                _roomFull = true;
                if(_draggableItemView!=null) {
                    Object.Destroy(_draggableItemView.gameObject);
                }
                _inventoryItemIconViewDuplicate.RestoreIconColor();
                Debug.LogWarning("Item Limit reached");
            }
        }

        public bool HandleEvent(IEvent evt)
        {
            // The cast assumes only ReturnFurnitureToInventoryEvent arrives, which matches the
            // single subscription made in Setup.
            ReturnFurnitureToInventoryEvent returnFurnitureToInventoryEvent = (ReturnFurnitureToInventoryEvent) evt;
            ReturnItemToInventory(returnFurnitureToInventoryEvent.roomItem, returnFurnitureToInventoryEvent.roomItem.itemModel);
            return true;
        }

        public void ReturnItemToInventory(TreehouseRoomItem roomItem, ItemModel itemIn)
        {
            _returnedRoomItem = roomItem;
            _returnedItemModel = itemIn;
            
            // While tabs are changing, placement is queued on the view and runs once the new tab
            // has loaded.
            if (_inventoryView.IsCurrentlyChangingTabs())
            {
                _inventoryView.DoActionAfterTabLoadFinished(PlaceReturnedItemToInventory);
            }
            else
            {
                PlaceReturnedItemToInventory();
            }
        }

        private void PlaceReturnedItemToInventory()
        {
            Object.Destroy(_returnedRoomItem.gameObject);

            _inventoryView.ReturnItem(_returnedItemModel);
            Singleton<EventManager>.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.INVENTORY_ITEM_CONSUMED, new Dictionary<string, object>
            {
                {"inventory_type", InventoryType.FURNITURE.ToString()},
                {"item_id", _returnedItemModel.itemID},
                {"method","DRAG"}
            }));
        }

        /// <summary>
        /// Detaches the listener added in Setup; without this the handler would keep receiving
        /// return events.
        /// </summary>
        public override void Destroy()
        {
            Singleton<EventManager>.Instance.DetachListener(this, typeof(ReturnFurnitureToInventoryEvent).ToString());
        }
    }

/*
 * Drives food icons: a drag or a tap ends by raising a FoodReleasedEvent with the item ID, the
 * moved icon, the dragged flag and a callback. The receiver reports whether the food was consumed.
 * If it was, the greyed placeholder is consumed from the inventory and an analytic is sent;
 * otherwise the icon snaps back. An icon held still long enough during a drag is released on its
 * own, as if the pointer had been lifted.
 */
using UnityEngine;

public class FoodInventoryItemHandler : InventoryItemHandler
    {
        /// <summary>
        /// Seconds of near stillness after which a held item is released automatically.
        /// </summary>
        private const float AUTO_DROP_DELAY = 0.6f;
        private const float MOVE_TOLERANCE = 0.005f;

        private Vector3 _itempreviousPosition;
        private float _itemStaticTimer;

        public FoodInventoryItemHandler(InventoryModel itemInventory) : base(itemInventory)
        {
        }

        protected override void AddListeners(InventoryItemIconView itemView)
        {
            base.AddListeners(itemView);
            itemView.onUpdateDrag.AddListener(delegate { OnDragUpdate(itemView); });
        }

        public override void OnStartDrag(InventoryItemIconView itemView)
        {
            base.OnStartDrag(itemView);
            // Seeds the stillness check from the drag's start position and clears the timer for
            // the new drag.
            _itempreviousPosition = _itemStartPosition;
            _itemStaticTimer = 0;
        }

        /// <summary>
        /// Adds each frame's delta time while the icon has moved no more than MOVE_TOLERANCE since
        /// the last update, and resets on larger moves. At 60 frames per second, about 36 still
        /// frames reach 0.6 seconds and call OnStopDrag. Only x and y count, because the positions
        /// are compared as Vector2.
        /// </summary>
        public void OnDragUpdate(InventoryItemIconView itemView)
        {
            Vector3 itemPosition = itemView.transform.position;
            if (Vector2.Distance(_itempreviousPosition, itemPosition) <= MOVE_TOLERANCE)
            {
                _itemStaticTimer += Time.deltaTime;
                if (_itemStaticTimer >= AUTO_DROP_DELAY)
                {
                    OnStopDrag(itemView);
                }
            }
            else
            {
                _itemStaticTimer = 0.0f;
            }

            _itempreviousPosition = itemPosition;
        }

        public override void OnStopDrag(InventoryItemIconView itemView)
        {
            base.OnStopDrag(itemView);
            TriggerHandlerEvent(itemView);
        }

        protected override void TriggerHandlerEvent(InventoryItemIconView itemView)
        {
            Singleton<EventManager>.Instance.TriggerEvent(new FoodReleasedEvent(itemView.itemModel.itemID, itemView.gameObject, _dragged, OnReleasedCallback));
        }

        protected void OnReleasedCallback(bool isConsumed)
        {
            if (!isConsumed)
            {
                SnapBack();
                return;
            }
            _inventoryView.ConsumeItem(_inventoryItemIconViewDuplicate);
            TriggerAnalytics(_inventoryItemIconViewDuplicate.itemModel.name);
        }

        protected virtual void TriggerAnalytics(string itemName)
        {
            Singleton<EventManager>.Instance.TriggerEvent(new InventoryItemUsedAnalyticEvent(InventoryType.FOOD, itemName, _dragged));
        }
    }

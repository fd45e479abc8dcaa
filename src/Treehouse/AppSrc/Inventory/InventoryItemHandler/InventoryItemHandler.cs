/*
 * Base behaviour shared by the inventory handlers. LoadItem registers the item as known, sets up
 * its icon and wires start-drag, stop-drag and tap to the virtual handlers. Starting a drag or
 * tapping clones the icon into a greyed placeholder that takes the original's slot, while the
 * original becomes the moving view. Subclasses override TriggerHandlerEvent to report the item's
 * use and call SnapBack when the use fails; the placeholder is later consumed or restored. Setup
 * must run before LoadItem, because LoadItem hands the stored inventory view to each icon.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class InventoryItemHandler : IInventoryItemHandler
    {
        /// <summary>
        /// Passed as the tween duration, so the snap-back takes zero time.
        /// </summary>
        protected const float SNAPBACK_SPEED = 0;
        protected InventoryView _inventoryView;
        protected InventoryModel _itemInventory;
        protected Vector3 _itemStartPosition;
        protected InventoryItemIconView _draggableItemView;
        protected InventoryItemIconView _inventoryItemIconViewDuplicate;
        /// <summary>
        /// True for a drag and false for a tap; forwarded in events and analytics.
        /// </summary>
        protected bool _dragged;

        public InventoryItemHandler(InventoryModel itemInventory)
        {
            _itemInventory = itemInventory;
        }

        public virtual void Setup(InventoryView inventoryView, List<ItemModel> inventoryItems)
        {
            _inventoryView = inventoryView;
        }

        public virtual void LoadItem(ItemModel itemModel, InventoryItemIconView itemView)
        {
            _itemInventory.AddItemToKnownItemsList(itemModel);
            itemView.Setup(itemModel, GetSprite(itemModel), _itemInventory, _inventoryView);
            AddListeners(itemView);
        }

        protected Sprite GetSprite(ItemModel itemModel)
        {
            return ItemLoader.GetSprite(itemModel.GetSpriteFilePath());
        }

        protected virtual void AddListeners(InventoryItemIconView itemView)
        {
            itemView.onStartDrag.AddListener(delegate { OnStartDrag(itemView); });
            itemView.onStopDrag.AddListener(delegate { OnStopDrag(itemView);});
            itemView.onTap.AddListener(delegate
            {
                if (DraggableObject.globalDraggingEnabled)
                {
                    OnTap(itemView);
                }
            });
        }

        public virtual void OnStartDrag(InventoryItemIconView itemView)
        {
            _itemStartPosition = itemView.ObjectRectTransform.anchoredPosition;
            _dragged = true;
            CreateInventoryItemDuplicate(itemView);
        }

        protected void CreateInventoryItemDuplicate(InventoryItemIconView itemView)
        {
            // The clone is made at the original's position and rotation under the same parent. The
            // original is then made the last sibling, so it draws above the other icons while it
            // moves.
            _inventoryItemIconViewDuplicate =
                UnityEngine.Object.Instantiate(itemView, itemView.gameObject.transform.position, itemView.gameObject.transform.rotation,
                    itemView.gameObject.transform.parent.transform);
            _inventoryItemIconViewDuplicate.InitByCopy(itemView);
            _inventoryItemIconViewDuplicate.GreyOutIcon();
            AddListeners(_inventoryItemIconViewDuplicate);
            _inventoryView.ReplaceInventoryItemView(itemView, _inventoryItemIconViewDuplicate);
            itemView.gameObject.transform.SetAsLastSibling();
            itemView.RemoveDecorations();
            _draggableItemView = itemView;
        }

        public virtual void OnStopDrag(InventoryItemIconView itemView)
        {
            itemView.RemoveAllListeners();
        }

        /// <summary>
        /// Listeners are removed first, so the tapped icon cannot start a drag or a second tap
        /// while its use is pending.
        /// </summary>
        public virtual void OnTap(InventoryItemIconView itemView)
        {
            itemView.RemoveAllListeners();
            CreateInventoryItemDuplicate(itemView);
            _dragged = false;
            itemView.pointerEnabled = false;
            TriggerHandlerEvent(itemView);
        }

        protected virtual void TriggerHandlerEvent(InventoryItemIconView itemView)
        {
            
        }

        protected virtual void SnapBack()
        {
            // When the tween completes, the moved view is destroyed unless it is already gone, and
            // the placeholder regains its normal colour.
            _draggableItemView.ObjectRectTransform.DOAnchorPos(_itemStartPosition, SNAPBACK_SPEED).OnComplete(delegate {
                if(_draggableItemView!=null) {
                    Object.Destroy(_draggableItemView.gameObject);
                }
                _inventoryItemIconViewDuplicate.RestoreIconColor();
            });
        }

        public virtual void Destroy()
        {
        }
    }

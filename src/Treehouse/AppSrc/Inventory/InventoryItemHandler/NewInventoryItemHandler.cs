/*
 * Serves tabs that mix item types by delegating each item to a handler for its category. Setup
 * scans the tab's items and creates one handler per category found, giving each the same view and
 * the full item list. LoadItem then picks the handler matching the item's type and lets it set up
 * and wire that icon. All four decoration types share one plain DecorationInventoryItemHandler, so
 * the per-category decoration analytics of its subclasses are not sent here. Destroy forwards to
 * whichever handlers were created.
 */
using System.Collections.Generic;

public class NewInventoryItemHandler : IInventoryItemHandler
    {
        protected InventoryModel _itemInventory;

        /// <summary>
        /// A scratch field overwritten by every LoadItem call; it carries nothing between calls.
        /// </summary>
        private InventoryItemHandler _currentInventoryItemHandler;
        private FoodInventoryItemHandler _foodInventoryItemHandler;
        private FurnitureInventoryItemHandler _furnitureInventoryItemHandler;
        private DecorationInventoryItemHandler _decorationInventoryItemHandler;
        private PotionInventoryItemHandler _potionInventoryItemHandler;

        /// <summary>
        /// This inventory model is passed to every category handler created later.
        /// </summary>
        public NewInventoryItemHandler(InventoryModel itemInventory)
        {
            _itemInventory = itemInventory;
        }

        public void Setup(InventoryView inventoryView, List<ItemModel> inventoryItems)
        {
            for (int i = 0; i < inventoryItems.Count; i++)
            {
                // Example: the types FOOD, DECORATION_WALL, FOOD and DECORATION_DOOR create two
                // handlers, food and decoration, because the repeats hit the null checks. An empty
                // list creates none.
                CreateItemHandlerForItemTypePresentInTab(inventoryItems[i].type, inventoryView, inventoryItems);
            }
        }

        private void CreateItemHandlerForItemTypePresentInTab(ItemType itemType, InventoryView inventoryView, List<ItemModel> inventoryItems)
        {
            // Types without a case, such as HOME_UPGRADE_COLOUR, get no handler.
            switch (itemType)
            {
                case ItemType.FOOD:
                {
                    if (_foodInventoryItemHandler == null)
                    {
                        _foodInventoryItemHandler = new FoodInventoryItemHandler(_itemInventory);
                        _foodInventoryItemHandler.Setup(inventoryView, inventoryItems);
                    }

                    break;
                }
                case ItemType.FURNITURE:
                {
                    if (_furnitureInventoryItemHandler == null)
                    {
                        _furnitureInventoryItemHandler = new FurnitureInventoryItemHandler(_itemInventory);
                        _furnitureInventoryItemHandler.Setup(inventoryView, inventoryItems);
                    }

                    break;
                }
                case ItemType.DECORATION_WALL:
                case ItemType.DECORATION_FLOOR:
                case ItemType.DECORATION_DOOR:
                case ItemType.DECORATION_WINDOW:
                {
                    if (_decorationInventoryItemHandler == null)
                    {
                        _decorationInventoryItemHandler = new DecorationInventoryItemHandler(_itemInventory);
                        _decorationInventoryItemHandler.Setup(inventoryView, inventoryItems);
                    }

                    break;
                }
                case ItemType.POTION:
                {
                    if (_potionInventoryItemHandler == null)
                    {
                        _potionInventoryItemHandler = new PotionInventoryItemHandler(_itemInventory);
                        _potionInventoryItemHandler.Setup(inventoryView, inventoryItems);
                    }

                    break;
                }
            }
        }

        public void LoadItem(ItemModel itemModel, InventoryItemIconView itemView)
        {
            switch (itemModel.type)
            {
                case ItemType.FOOD:
                    {
                        _currentInventoryItemHandler = _foodInventoryItemHandler;
                        break;
                    }
                case ItemType.FURNITURE:
                    {
                        _currentInventoryItemHandler = _furnitureInventoryItemHandler;
                        break;
                    }
                case ItemType.DECORATION_WALL:
                case ItemType.DECORATION_FLOOR:
                case ItemType.DECORATION_DOOR:
                case ItemType.DECORATION_WINDOW:
                    {
                        _currentInventoryItemHandler = _decorationInventoryItemHandler;
                        break;
                    }
                case ItemType.POTION:
                    {
                        _currentInventoryItemHandler = _potionInventoryItemHandler;
                        break;
                    }
                // Item types with no category handler are skipped here.
                default:
                    {
                        _currentInventoryItemHandler = null;
                        break;
                    }
            }

            // This is also null when Setup saw no item of this category and so never created its
            // handler. Such an icon is neither set up nor given listeners.
            if (_currentInventoryItemHandler != null)
            {
                _currentInventoryItemHandler.LoadItem(itemModel, itemView);
            }
        }

        /// <summary>
        /// Of these handlers, only the furniture one subscribes to events in Setup, but each one
        /// created is told to tear down.
        /// </summary>
        public void Destroy()
        {
            if (_foodInventoryItemHandler != null)
            {
                _foodInventoryItemHandler.Destroy();
            }

            if (_furnitureInventoryItemHandler != null)
            {
                _furnitureInventoryItemHandler.Destroy();
            }

            if (_decorationInventoryItemHandler != null)
            {
                _decorationInventoryItemHandler.Destroy();
            }

            if (_potionInventoryItemHandler != null)
            {
                _potionInventoryItemHandler.Destroy();
            }
        }
    }

/*
 * Base component for one inventory tab button. init stores the shared inventory model and filter
 * settings. Subclasses set _inventoryType there and override GetInventory and GetItemHandler to
 * supply their own item list and handler. Filter and its helpers build new result lists from one
 * item category of the model. The click hook forwards this tab to a caller-supplied action.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class InventoryTab : MonoBehaviour {
    [SerializeField]
    protected Image _tabIcon;
    [SerializeField]
    protected Image _tabBackground;
    [SerializeField]
    private Color _backgroundTint = Color.white;
    [SerializeField]
    protected Button _button;
    [SerializeField]
    private Sprite _paginationSprite;
    protected InventoryType _inventoryType;
    protected InventoryModel _itemInventory;
    protected InventoryFilter _inventoryFilter;

    /// <summary>
    /// Subclasses call this first and then set _inventoryType, which their GetInventory uses as the
    /// filter key, so init must run before GetInventory.
    /// </summary>
    public virtual void init(InventoryModel itemInventory, InventoryFilter inventoryFilter) {
        _itemInventory = itemInventory;
        _inventoryFilter = inventoryFilter;
    }

    public void AddListener(System.Action<InventoryTab, bool> onClickAction) {
        // The flag passed with the click is always false on this path.
        _button.onClick.AddListener(() => { onClickAction(this, false); });
    }

    public InventoryType InventoryType { get { return _inventoryType; } }
    public Color BackgroundTint { get { return _backgroundTint; } }
    public Sprite paginationSprite { get { return _paginationSprite; } }

    /// <summary>
    /// Base tabs return null for both the handler and the item list; only subclasses supply real
    /// ones.
    /// </summary>
    public virtual IInventoryItemHandler GetItemHandler() { return null; }

    public virtual List<ItemModel> GetInventory() {
        return null;
    }

    private void OnDestroy() {
        // Clears every listener on the button, not only the ones added through AddListener.
        _button.onClick.RemoveAllListeners();
    }

    /// <summary>
    /// Reads the category list from the model and returns a new filtered list. Only SPECIFIC_IDS
    /// (with a List&lt;int&gt; parameter) and MULTIPLES_ONLY (with a TreehouseModel parameter)
    /// produce items. Any other filter type, or an empty category, yields an empty list.
    /// </summary>
    protected virtual List<ItemModel> Filter(ItemType itemType, InventoryFilterType filter, object filterParam) {
        List<ItemModel> items = _itemInventory.items[itemType];
        List<ItemModel> result = new List<ItemModel>();
        for (int i = 0; i < items.Count; i++) {
            switch (filter) {
                case InventoryFilterType.SPECIFIC_IDS:
                    result = FilterBySpecificIDs(items, (List<int>)filterParam);
                    break;
                case InventoryFilterType.MULTIPLES_ONLY:
                    result = FilterByMultiples(items, (TreehouseModel)filterParam);
                    break;
            }
        }
        return result;
    }

    /// <summary>
    /// Keeps items whose itemID appears in specificIds and preserves the input order.
    /// </summary>
    protected List<ItemModel> FilterBySpecificIDs(List<ItemModel> items, List<int> specificIds) {
        List<ItemModel> result = new List<ItemModel>();
        for (int i = 0; i < items.Count; i++) {
            if (specificIds.Contains(items[i].itemID)) {
                result.Add(items[i]);
            }
        }
        return result;
    }

    /// <summary>
    /// Keeps an item if the player owns at least one and the total count is above one. For
    /// moshlings with a treehouse given, the copies placed in all rooms count toward the total, and
    /// the favourite adds one more. Example: one owned plus one placed makes 2, so it is kept. None
    /// owned plus three placed is excluded. A non-moshling needs an owned quantity of 2 or more.
    /// </summary>
    protected virtual List<ItemModel> FilterByMultiples(List<ItemModel> items, TreehouseModel treehouseModel) {
        List<ItemModel> result = new List<ItemModel>();
        for (int i = 0; i < items.Count; i++) {
            int treehouseItemQuantity = 0;
            if (items[i].type == ItemType.MOSHLING && treehouseModel != null) {
                treehouseItemQuantity = treehouseModel.GetMoshlingAmountInAllRooms(items[i].itemID);
                if (treehouseModel.FavouriteMoshling.moshlingInfo.moshlingID == items[i].itemID) {
                    treehouseItemQuantity++;
                }
            }
            int quantity = _itemInventory.ItemQuantity(items[i]);
            if (quantity + treehouseItemQuantity > 1 && quantity >= 1) {
                result.Add(items[i]);
            }
        }
        return result;
    }
}

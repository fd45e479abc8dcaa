/*
 * Drives the shop screen: Setup wires the exit and back buttons, loads the favourite moshling,
 * binds the currency counter and gives one tab view to each displayable item list in order, then
 * hides the tab views left over. Item views and shelves must be pre-created through
 * GenerateItemView and GenerateShelf, and sprites registered through StoreItemSprite, before a tab
 * is shown, because CreateItemView pulls from that pool, that shelf list and that sprite
 * dictionary. Switching tabs returns every shown item view to the pool and refills the shelves
 * from the new list, three items per shelf, leaving out items the player may no longer buy.
 * Tapping an item opens a confirmation pop-up whose buy action goes to the onBuyPressed callback,
 * and scroll speed drives start, loop and end sound effects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ShopView : MonoBehaviour {

    /// <summary>
    /// Float so the shelf index division in CreateItemView is not integer division;
    /// Mathf.FloorToInt then drops the fraction.
    /// </summary>
    public const float ITEMS_PER_SHELF = 3;

    [SerializeField]
    private Button _exitButton;

    [SerializeField]
    private CurrencyCounter _currencyCounter;

    [SerializeField]
    private VerticalLayoutGroup _shelvesGroup;

    [SerializeField]
    private Image _itemPanelBackground;

    [SerializeField]
    private ShopItemView _itemViewPrefab;

    [SerializeField]
    private ShopTabView[] _tabs;

    [SerializeField]
    private SpriteAtlasModel _tabsIconModel;

    [SerializeField]
    private Transform _moshlingTarget;

    [SerializeField]
    private Transform _inactiveTabsGroup;

    [SerializeField]
    private Transform _activeTabGroup;

    [SerializeField]
    private ShopConfirmationPopUp _confirmationPopUp;

    [SerializeField]
    private GridLayoutGroup _shelfPrefab;

    [SerializeField]
    private ScrollRect _scrollRect;

    [Header("Audio")]
    [SerializeField]
    private AudioClip _scrollStart;

    [SerializeField]
    private AudioClip _scrollLoop;

    [SerializeField]
    private AudioClip _scrollEnd;

    [SerializeField]
    private Dictionary<ShopItemList, ShopTabView> _shopTabs = new Dictionary<ShopItemList, ShopTabView>();

    protected GameModel _gameModel;

    private CurrencyModel _currencyModel;
    private InventoryModel _itemInventory;
    /// <summary>
    /// Receives the selected item when the confirmation pop-up's buy action fires; this view only
    /// forwards it.
    /// </summary>
    private Action<ShopItemData> _onBuyPressed;

    /// <summary>
    /// Sprite per item, where the first registration for a key wins; every item shown needs an
    /// entry, since CreateItemView, the pop-up and furniture names index it directly.
    /// </summary>
    private Dictionary<ShopItemData, Sprite> _itemSpriteDictionary =
        new Dictionary<ShopItemData, Sprite>();

    private List<ShopItemView> _itemViews = new List<ShopItemView>();
    /// <summary>
    /// Inactive views waiting to be placed; CreateItemView takes index 0 and ClearShelves puts
    /// shown views back.
    /// </summary>
    private List<ShopItemView> _itemViewPool = new List<ShopItemView>();
    private List<GridLayoutGroup> _shelves = new List<GridLayoutGroup>();

    private ShopTabView _activeTab;
    private ShopItemData _selectedItem;
    private bool _playingScrollSFX;
    /// <summary>
    /// Set while the confirmation pop-up is up so further taps are ignored until the pop-up's close
    /// callback clears it.
    /// </summary>
    private bool _isPopUpOpened;
    /// <summary>
    /// Set by HandleStart; when null or empty, exiting goes to "ShoppingCentre".
    /// </summary>
    private string _returnLocation;
    private ShopKeeperView _shopKeeperView;

    public virtual void Setup(GameModel gameModel, Action<ShopItemData> onBuyPressed,
     List<ShopItemList> shopItemLists, ShopKeeperView shopKeeperView) {
        _gameModel = gameModel;
        _onBuyPressed = onBuyPressed;
        _currencyModel = gameModel.CurrencyModelRox;
        _itemInventory = gameModel.InventoryModel;
        _shopKeeperView = shopKeeperView;

        // Device back and the exit button share one handler, and OnExitPressed removes the back
        // receiver again.
        BackButtonManager.Instance.AddReceiver(OnExitPressed);
        _exitButton.onClick.AddListener(OnExitPressed);

        _isPopUpOpened = false;

        SetupMoshling(gameModel.MoshlingLibrary.favouriteMoshling.moshlingInfo);
        SetupCurrency();
        for (int i = 0; i < shopItemLists.Count; i++) {
            if (shopItemLists[i].shouldDisplayTab) {
                SetupTab(shopItemLists[i]);
                // Only lists that get a tab are sorted.
                shopItemLists[i].SortItems();
            }
        }
        // Tab views beyond the number of assigned lists stay hidden, e.g. 4 tab views and 3
        // displayable lists hide _tabs[3].
        for (int i = _shopTabs.Count; i < _tabs.Length; i++) {
            _tabs[i].gameObject.SetActive(false);
        }

        _scrollRect.onValueChanged.AddListener(OnScrollListChanged);
    }

    public void ShowTab(ShopItemList itemList) {
        // Throws KeyNotFoundException for a list that was given no tab in Setup.
        _shopTabs[itemList].HandleTabPressed();
    }

    public void HandleStart(string returnLocation) {
        _returnLocation = returnLocation;
        // The return location is kept for OnExitPressed.
        StartCoroutine(_shopKeeperView.PlayWelcomeAnim());
    }

    public void GenerateItemView() {
        ShopItemView shopItemView = Instantiate(_itemViewPrefab);
        shopItemView.gameObject.SetActive(false);
        _itemViewPool.Add(shopItemView);
    }

    public void StoreItemSprite(ShopItemData shopItemData, Sprite sprite) {
        if (shopItemData.itemType == ItemType.SPOON){
            UnityEngine.Debug.LogFormat("Adding sprite {1} for item {0}", shopItemData.name_EditorOnly, sprite.name);
        }
        // Later calls for an item already stored are ignored, so the first sprite is kept.
        if (!_itemSpriteDictionary.ContainsKey(shopItemData)) {
            _itemSpriteDictionary.Add(shopItemData, sprite);
        }
    }

    public void DisplayItemList(ShopItemList itemList) {
        for (int i = 0; i < itemList.shopItems.Length; i++) {
            CreateItemView(itemList.shopItems[i]);
        }
        _currencyCounter.RefreshCurrencyLabel();
    }

    private void SetupCurrency() {
        _currencyCounter.SetCurrencyModel(_currencyModel);
        _currencyCounter.RefreshCurrencyLabel();
    }

    private void OnExitPressed() {
        string exitLocation = string.IsNullOrEmpty(_returnLocation) ? "ShoppingCentre" : _returnLocation;
        BackButtonManager.Instance.RemoveReceiver(OnExitPressed);
        Singleton<EventManager>.Instance.TriggerEvent(new LoadPlayAreaEvent(exitLocation, null));
        _scrollRect.onValueChanged.RemoveListener(OnScrollListChanged);
        StopPlayingScrollSFX();
    }

    private void CreateItemView(ShopItemData shopItemData) {
        // Starts equal to shopItemData; its cost may change below, and the sprite is stored again
        // under this value when the dictionary lacks it, so the sprite lookup when setting up the
        // view succeeds.
        ShopItemData newShopItemData = shopItemData;

        // A maxAmount of -1 means no cap; otherwise the item is not shown once the owned count
        // reaches the cap.
        if (shopItemData.maxAmount != -1
         && ShopItemParser.NumberOwned(shopItemData, _gameModel) >= shopItemData.maxAmount) {
            return;
        }

        // Buy-once items are not shown once owned, while pay-once items stay but cost 0 once
        // owned.
        if (shopItemData.buyOnceOnly) {
            ItemModel itemModel = _gameModel.InventoryModel.GetItemModel(shopItemData.itemType, shopItemData.id);
            if (_itemInventory.HasItem(itemModel)) {
                return;
            }
        } else if (shopItemData.payOnceOnly) {
            ItemModel itemModel = _gameModel.InventoryModel.GetItemModel(shopItemData.itemType, shopItemData.id);
            if (_itemInventory.HasItem(itemModel)) {
                newShopItemData.cost = 0;
            }
            if (!_itemSpriteDictionary.ContainsKey(newShopItemData)) {
                Sprite sprite = _itemSpriteDictionary[shopItemData];
                StoreItemSprite(newShopItemData, sprite);
            }
        } else if (shopItemData.variableCost) {
            ItemModel itemModel = _gameModel.InventoryModel.GetItemModel(shopItemData.itemType, shopItemData.id);
            int owned = _gameModel.InventoryModel.ItemQuantity(itemModel);
            // Price grows linearly with copies owned: baseCost 100, costIncreaseAmount 50 and 2
            // owned give 200.
            newShopItemData.cost = shopItemData.baseCost + shopItemData.costIncreaseAmount * owned;
            if (!_itemSpriteDictionary.ContainsKey(newShopItemData)) {
                Sprite sprite = _itemSpriteDictionary[shopItemData];
                StoreItemSprite(newShopItemData, sprite);
            }
        }

        // Requires a pooled view: with an empty pool, index 0 throws ArgumentOutOfRangeException,
        // so GenerateItemView must have been called often enough.
        ShopItemView shopItemView = _itemViewPool[0];
        _itemViewPool.RemoveAt(0);
        shopItemView.Setup(newShopItemData, _itemSpriteDictionary[newShopItemData],
            HandleItemTapped, _gameModel.MonstarModel);
        // Three views per shelf: views 0 to 2 land on shelf 0, and with Count 3 the next gives 3/3
        // = 1, so shelf 1; the shelf list must already hold that index.
        int shelfIndex = Mathf.FloorToInt(_itemViews.Count / ITEMS_PER_SHELF);
        shopItemView.transform.SetParent(_shelves[shelfIndex].transform, false);
        // The shelf is activated here because ClearShelves hides all of them.
        _shelves[shelfIndex].gameObject.SetActive(true);
        shopItemView.gameObject.SetActive(true);
        _itemViews.Add(shopItemView);
        shopItemView.ToggleEnabled(true);
    }

    private void HandleItemTapped(ShopItemData shopItemData) {
        if (!_isPopUpOpened) {
            _isPopUpOpened = true;
            _selectedItem = shopItemData;
            string itemName = GetItemName(shopItemData);
            int itemCost = GetItemCost(_selectedItem);
            // The cost shown and compared is the one possibly adjusted in CreateItemView;
            // affordability is only passed to the pop-up.
            bool canAfford = _currencyModel.totalCurrency >= itemCost;
            _confirmationPopUp.Show(itemName, itemCost, _itemSpriteDictionary[shopItemData],
                canAfford, HandleItemBought, ItemPopUpClosed);
            _shopKeeperView.PlayRandomTalkAnim();
            StopPlayingScrollSFX();
            Singleton<EventManager>.Instance.TriggerEvent(new AnalyticFTUEEvent(FTUEStepName.ItemTapped, ""));
        }
    }

    private int GetItemCost(ShopItemData itemData) {
        return itemData.cost;
    }

    private void ItemPopUpClosed() {
        _isPopUpOpened = false;
    }

    /// <summary>
    /// Builds a localization key per item type; types not listed return an empty string.
    /// </summary>
    private string GetItemName(ShopItemData shopItemData) {
        string itemName = "";
        switch (shopItemData.itemType) {
            case ItemType.SPOON:
                itemName = LocalizationManager.GetText("item_spoon");
                break;
            case ItemType.FOOD:
                // Ids are zero-padded to two digits, e.g. id 7 gives key room_food_07.
                itemName = LocalizationManager.GetText(string.Format("room_food_{0}", shopItemData.id.ToString("D2")));
                break;
            case ItemType.DECORATION_DOOR:
                itemName = LocalizationManager.GetText(string.Format("room_{0}_door", GetItemNameKey(shopItemData)));
                break;
            case ItemType.DECORATION_FLOOR:
                itemName = LocalizationManager.GetText(string.Format("room_{0}_floor", GetItemNameKey(shopItemData)));
                break;
            case ItemType.DECORATION_WINDOW:
                itemName = LocalizationManager.GetText(string.Format("room_{0}_window", GetItemNameKey(shopItemData)));
                break;
            case ItemType.DECORATION_WALL:
                itemName = LocalizationManager.GetText(string.Format("room_{0}_wall", GetItemNameKey(shopItemData)));
                break;
            case ItemType.HOME_UPGRADE_FLOOR:
                itemName = LocalizationManager.GetText("item_addFloor_icon");
                break;
            case ItemType.HOME_UPGRADE_COLOUR:
                itemName = LocalizationManager.GetText(string.Format("home_colour_{0}", GetItemNameKey(shopItemData)));
                // A free colour is phrased as a question by prefixing the use text and appending a
                // question mark.
                if (shopItemData.cost == 0) {
                    itemName = LocalizationManager.GetText("use") + itemName + "?";
                }
                break;
            case ItemType.FURNITURE:
                // Furniture names come from the stored sprite name, so the item needs a sprite
                // entry.
                string spriteName = _itemSpriteDictionary[shopItemData].name;
                // For this item the sprite name is cut at its last underscore, e.g. abc_2 gives
                // key room_abc; a name without an underscore makes Substring throw.
                if (shopItemData.name_EditorOnly == "Golden Statue"){
                    itemName = LocalizationManager.GetText(string.Format("room_{0}",
                    spriteName.Substring(0, spriteName.LastIndexOf("_"))));
                } else {
                    itemName = LocalizationManager.GetText(string.Format("room_{0}",
                    spriteName));
                }
                break;
        }
        return itemName;
    }

    private string GetItemNameKey(ShopItemData shopItemData) {
        // The lowercased inventory model name forms the middle of decoration and colour keys.
        return _itemInventory.GetItemModel(shopItemData.itemType, shopItemData.id).name.ToLower();
    }

    private void HandleItemBought() {
        // Forwards the item remembered at tap time.
        _onBuyPressed(_selectedItem);
    }

    public void AnimateCurrencySpent(int amountSpent) {
        StartCoroutine(_currencyCounter.AnimateCurrencySpent(amountSpent));
    }

    private void SetupTab(ShopItemList itemList) {
        // Tab views are handed out in order, using the count of assigned lists as the next index;
        // more displayable lists than tab views throws IndexOutOfRangeException.
        ShopTabView shopTabView = _tabs[_shopTabs.Count];
        shopTabView.Setup(itemList, _tabsIconModel, OnTabChanged);
        _shopTabs[itemList] = shopTabView;
    }

    public void RefreshTab() {
        // Rebuilds the active tab's shelves so owned counts and costs are read again; does nothing
        // before any tab is chosen.
        if (_activeTab != null) {
            OnTabChanged(_activeTab.GetShopItemList);
        }
    }

    protected virtual void OnTabChanged(ShopItemList itemList) {
        // The previous tab is deactivated and moved back to the inactive group before the new one
        // moves to the active group.
        if (_activeTab!= null) {
            _activeTab.ToggleActive(false);
            _activeTab.transform.SetParent(_inactiveTabsGroup, true);
        }

        // Resets the shelf content's anchored position to the origin so a new list does not
        // inherit the old scroll offset.
        _shelvesGroup.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);
        _itemPanelBackground.color = itemList.colorTheme;
        for(int i=0; i<_shelves.Count; i++) {
            // Tints the first Image on or under each shelf, inactive ones included.
            _shelves[i].GetComponentInChildren<Image>(true).color = itemList.colorTheme;
        }

        _activeTab = _shopTabs[itemList];
        _activeTab.transform.SetParent(_activeTabGroup, true);
        ClearShelves();
        if (itemList.shopItems.Length > 0) {
            DisplayItemList(itemList);
        }
    }

    public void GenerateShelf() {
        // Shelves are parented in creation order, so a shelf's index matches its place in the
        // vertical layout.
        GridLayoutGroup newShelf = Instantiate(_shelfPrefab);
        newShelf.transform.SetParent(_shelvesGroup.transform, false);
        _shelves.Add(newShelf);
    }

    protected void ClearShelves() {
        // Shown views go back to the pool in display order and keep their current parent until
        // reused.
        for (int i = 0; i < _itemViews.Count; i++) {
            _itemViews[i].gameObject.SetActive(false);
            _itemViewPool.Add(_itemViews[i]);
        }
        _itemViews.Clear();
        for (int i = 0; i < _shelves.Count; i++) {
            _shelves[i].gameObject.SetActive(false);
        }
    }

    private void SetupMoshling(MoshlingInfo faveMoshling) {
        MoshlingView moshling = MoshlingLoader.Load(
            faveMoshling,
            _moshlingTarget,
            0.018f).GetComponent<MoshlingView>();
        moshling.SetLayer(-3, "Foreground");
        moshling.AddEmoshiView();
        moshling.ShowEmoshiViewMood(0.5f);
    }

    private void OnScrollListChanged(Vector2 position) {
        // Only vertical speed counts; above 300 starts the sounds and below 50 stops them, so
        // speeds in between keep the current state.
        float velocity = Mathf.Abs(_scrollRect.velocity.y);
        if (velocity > 300 && !_playingScrollSFX) {
            _playingScrollSFX = true;
            Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _scrollStart, 0.4f));
            StartCoroutine(DelayScrollSounds());
        } else if (velocity < 50 && _playingScrollSFX) {
            StopPlayingScrollSFX();
            Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _scrollEnd, 1));
            // Zeroing velocity ends the remaining slow drift once the end sound plays.
            _scrollRect.velocity = Vector2.zero;
        }
    }

    private IEnumerator DelayScrollSounds() {
        // The loop starts 0.2 s after the start sound.
        yield return new WaitForSeconds(0.2f);
        Singleton<EventManager>.Instance.TriggerEvent(new PlayLoopingSfxEvent(_scrollLoop, 0.2f));
    }

    private void StopPlayingScrollSFX() {
        _playingScrollSFX = false;
        Singleton<EventManager>.Instance.TriggerEvent(new StopLoopingSfxEvent());
    }
}

using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

/// <summary>
/// The entry point of a shop scene ("ShopGrossery", "ShopDIY"): its tabs are the item lists the shop type config
/// ("shopTypeItems") names for this shop, each parsed from its own config; an item is bought with rox.
/// Scene params: the index in the shop's ordered lists of the tab to open first (or null: the first tab shown), the
/// play area to return to (or null: the shopping centre). The egg hidden at the shop's spot is set up with it.
/// </summary>
public class ShopPlayAreaController : AbstractPlayAreaInterface
{
    [SerializeField] private string _shopType;
    [SerializeField] private ShopView _shopView;
    [SerializeField] private ShopKeeperView _shopKeeperView;
    [SerializeField] private AudioClip _music;
    [SerializeField] private HiddenEggView _hiddenEggView;

    private List<ShopItemList> _shopItemLists;
    private int _firstTab;
    private string _returnLocation;

    public override void SetupArea()
    {
        Debug.Log("[ShopPlayAreaController] SetupArea " + _shopType);

        _firstTab = 0;
        _returnLocation = null;
        if (_sceneParams != null)
        {
            if (_sceneParams.Length >= 1 && _sceneParams[0] != null)
            {
                _firstTab = int.Parse(_sceneParams[0] as string);
            }
            if (_sceneParams.Length >= 2)
            {
                _returnLocation = _sceneParams[1] as string;
            }
        }

        _shopItemLists = ParseShopItemLists();
        CreateShelvesAndItemViews();
        _shopView.Setup(_gameModel, OnBuyPressed, _shopItemLists, _shopKeeperView);
        SetupHiddenEggs(new[] { _hiddenEggView });

        base.SetupArea();
    }

    private List<ShopItemList> ParseShopItemLists()
    {
        JSONArray versionIds = JSON.Parse(VersionManager.GetConfig(VersionID.shopTypeItems))[_shopType].AsArray;

        List<ShopItemList> shopItemLists = new List<ShopItemList>();
        for (int i = 0; i < versionIds.Count; i++)
        {
            VersionID versionId = (VersionID)System.Enum.Parse(typeof(VersionID), versionIds[i].Value);
            ShopItemList shopItemList = ShopItemParser.Parse(versionId, _gameModel);
            for (int j = 0; j < shopItemList.shopItems.Length; j++)
            {
                _shopView.StoreItemSprite(shopItemList.shopItems[j], ItemLoader.GetSprite(GetItemModel(shopItemList.shopItems[j]).GetSpriteFilePath()));
            }
            shopItemLists.Add(shopItemList);
        }
        shopItemLists.Sort((l, r) => l.order.CompareTo(r.order));

        return shopItemLists;
    }

    private ItemModel GetItemModel(ShopItemData shopItemData)
    {
        if (shopItemData.itemType == ItemType.SPOON)
        {
            return new SpoonItemModel(1);
        }
        return _gameModel.InventoryModel.GetItemModel(shopItemData.itemType, shopItemData.id);
    }

    // enough item views and shelves for the longest tab
    private void CreateShelvesAndItemViews()
    {
        int mostItems = 0;
        for (int i = 0; i < _shopItemLists.Count; i++)
        {
            mostItems = Mathf.Max(mostItems, _shopItemLists[i].shopItems.Length);
        }

        for (int i = 0; i < mostItems; i++)
        {
            _shopView.GenerateItemView();
        }
        for (int i = 0; i < Mathf.CeilToInt(mostItems / ShopView.ITEMS_PER_SHELF); i++)
        {
            _shopView.GenerateShelf();
        }
    }

    public override void HandleLoadComplete()
    {
        Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.MUSIC, _music, 0.6f));
    }

    public override void StartArea()
    {
        Debug.Log("[ShopPlayAreaController] StartArea");

        ShopItemList firstTab = _shopItemLists.Find(itemList => itemList.shouldDisplayTab);
        if (_firstTab < _shopItemLists.Count && _shopItemLists[_firstTab].shouldDisplayTab)
        {
            firstTab = _shopItemLists[_firstTab];
        }
        if (firstTab != null)
        {
            _shopView.ShowTab(firstTab);
        }
        _shopView.HandleStart(_returnLocation);
    }

    private void OnBuyPressed(ShopItemData shopItemData)
    {
        CurrencyModel roxModel = _gameModel.CurrencyModelRox;
        if (roxModel.totalCurrency < shopItemData.cost)
        {
            Debug.LogWarning("[ShopPlayAreaController] Not enough rox for " + shopItemData.itemType + " " + shopItemData.id);
            return;
        }

        Debug.Log("[ShopPlayAreaController] Bought " + shopItemData.itemType + " " + shopItemData.id + " for " + shopItemData.cost);
        roxModel.SpendCurrency(shopItemData.cost);

        if (shopItemData.itemType == ItemType.SPOON)
        {
            _gameModel.CurrencyModelSpoons.AddCurrency(1);
        }
        else
        {
            ItemModel itemModel = GetItemModel(shopItemData);
            if (!shopItemData.payOnceOnly || !_gameModel.InventoryModel.HasItem(itemModel))
            {
                _gameModel.InventoryModel.AddItem(itemModel);
            }
        }

        _shopView.AnimateCurrencySpent(shopItemData.cost);
        _shopView.RefreshTab();
    }

    // the shelves' scroll loop stops however the shop is left (its exit button stops it too)
    public override void DisposeArea()
    {
        Debug.Log("[ShopPlayAreaController] DisposeArea");
        Singleton<EventManager>.Instance.TriggerEvent(new StopLoopingSfxEvent());
    }
}

/*
 * Runs a sell confirmation pop-up for an inventory item. Init wires the two buttons and loads four
 * shop price lists into a dictionary. Show looks up the item's shop cost, takes 40% of it as the
 * sell price and counts the on-screen price up from zero over a few frames. Sell passes the price
 * and item sprite to the caller's callback, while cancel only notifies the caller; both hide the
 * pop-up and stop the count. Init must run before Show, because Show reads the game model and the
 * parsed lists.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SellPopUpView : MonoBehaviour
{
    [SerializeField]
    private Button _cancelButton;
    [SerializeField]
    private Button _sellButton;
    [SerializeField]
    private Image _itemImage;
    [SerializeField]
    private TextMeshProUGUI _priceTxt;
    [SerializeField]
    private AudioClip _itemPricedSfx;
    [SerializeField]
    private AudioClip _itemSoldSfx;

    /// <summary>
    /// Used when the item is not in its list or its type has no list; 25 becomes a sell price of 10
    /// after the 0.4 factor.
    /// </summary>
    private const int DEFAULT_SELL_PRICE = 25;
    /// <summary>
    /// Fraction of the shop cost paid on sale, e.g. a cost of 100 sells for 40.
    /// </summary>
    private const float SOLD_PRICE = 0.4f;

    private GameModel _gameModel;

    private Action<int, Sprite> _onSell;
    private Action _onCancel;
    private int _sellPrice;

    /// <summary>
    /// Keyed by shop list; filled once in Init and read by SearchPriceInShopItemList.
    /// </summary>
    private Dictionary<VersionID, ShopItemList> _itemPriceLists = new Dictionary<VersionID, ShopItemList>();

    public void Init(GameModel gameModel, Action<int, Sprite> onSell, Action onCancel)
    {
        gameObject.SetActive(false);

        _gameModel = gameModel;
        _onSell = onSell;
        _onCancel = onCancel;

        _sellButton.onClick.AddListener(OnSellClicked);
        _cancelButton.onClick.AddListener(OnCancelClicked);

        ParseItemList();
    }

    private void ParseItemList()
    {
        ParseShopItemListList(VersionID.decorations);
        ParseShopItemListList(VersionID.food);
        ParseShopItemListList(VersionID.ingredients);
        ParseShopItemListList(VersionID.furniture);
    }

    private void ParseShopItemListList(VersionID versionID)
	{
        ShopItemList shopItemData = ShopItemParser.Parse(versionID, _gameModel);
        // Dictionary.Add throws on a repeated key, so a second Init call on the same instance
        // would fail here.
        _itemPriceLists.Add(versionID, shopItemData);
	}

    public void Show(ItemType itemType, int itemId)
    {
        int finalPrice = GetItemPrice(itemType, itemId);
        ItemModel itemModel = _gameModel.ItemLibrary.items[itemType][itemId];
        _itemImage.sprite = ItemLoader.GetSprite(itemModel.GetSpriteFilePath());
        // The object is activated before StartCoroutine below, because Unity cannot start a
        // coroutine on an inactive GameObject.
        gameObject.SetActive(true);

        _sellPrice = Mathf.RoundToInt(SOLD_PRICE * finalPrice);
        // Resets the text to 0000 so the previous item's price is not shown while the count
        // starts.
        UpdateCounterText(0);
        StartCoroutine(UpdatePrice(_sellPrice));
    }

    /// <summary>
    /// Picks the shop list by item type; food checks the food list and then the ingredients list,
    /// and any other type or unlisted item falls back to DEFAULT_SELL_PRICE.
    /// </summary>
    private int GetItemPrice(ItemType itemType, int itemId)
    {
        int price = 0;
        switch (itemType)
        {
            case ItemType.FURNITURE:
                price = SearchPriceInShopItemList(VersionID.furniture, itemId);
                break;

            case ItemType.FOOD:
                price = SearchPriceInShopItemList(VersionID.food, itemId);
                if (price == -1)
                {
                    price = SearchPriceInShopItemList(VersionID.ingredients, itemId);
                }
                break;

            case ItemType.DECORATION_WALL:
            case ItemType.DECORATION_FLOOR:
            case ItemType.DECORATION_DOOR:
            case ItemType.DECORATION_WINDOW:
                price = SearchPriceInShopItemList(VersionID.decorations, itemId);
                break;

            default:
                price = -1;
                break;
        }

        if (price == -1)
        {
            price = DEFAULT_SELL_PRICE;
        }

        return price;
    }

	/// <summary>
	/// Linear scan that returns the cost of the first entry with a matching id, or -1 as a
	/// not-found marker that GetItemPrice checks.
	/// </summary>
	private int SearchPriceInShopItemList(VersionID versionID, int itemId)
    {
        ShopItemData[] shopItems = _itemPriceLists[versionID].shopItems;
        for (int i = 0; i < shopItems.Length; i++)
        {
            if (shopItems[i].id == itemId)
            {
                return shopItems[i].cost;
            }
        }

        return -1;
    }

    System.Collections.IEnumerator UpdatePrice(int finalPrice)
    {
        // Start the counter off at 0
        int currentPrice = 0;
        // Get the number of steps the counter will increase with each 'tick'. This is limited to 60 so it is over 1 second at 60 fps.
        int steps = Mathf.RoundToInt(0.016f * finalPrice);
        
        // Encase the steps are tiny, we still want a nice animation.
        if(steps < 1) steps = 1;
        
        // While the current price is still smaller than the final price
        while (currentPrice < finalPrice)
        {
            // Increase the price by the steps
            currentPrice += steps;
            // The counter can pass the target: 400 gives a step of 6, so the last pass shows 402,
            // and the call after the loop corrects it.
            UpdateCounterText(currentPrice);
            // Wait next frame
            yield return new WaitForEndOfFrame();
        }
        // Make sure the final price is correct in the end
        UpdateCounterText(finalPrice);
        Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _itemPricedSfx));
    }

    private void OnSellClicked()
    {
        // Stops the count so it cannot overwrite the text or play the priced sound after the sale.
        StopAllCoroutines();
        UpdateCounterText(_sellPrice);
        // Invoked before the sprite is cleared below, so the callback still receives the item's
        // sprite.
        _onSell.Invoke(_sellPrice, _itemImage.sprite);
        gameObject.SetActive(false);
        _itemImage.sprite = null;
        Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _itemSoldSfx));
    }

    private void UpdateCounterText(int price)
    {
        string priceString = price.ToString();
        // Left-pads to four digits, e.g. 40 becomes 0040; for five or more digits this is negative
        // and nothing is added.
        int extraZeroesNeeded = 4 - priceString.Length;
        string extraZeroes = "";
        for (int i = 0; i < extraZeroesNeeded; ++i)
        {
            extraZeroes += "0";
        }
        _priceTxt.text = extraZeroes + priceString;
    }

    private void OnCancelClicked()
    {
        gameObject.SetActive(false);
        StopAllCoroutines();
        _itemImage.sprite = null;
        _onCancel.Invoke();
    }

    private void OnDestroy()
    {
        StopAllCoroutines();
        _itemImage.sprite = null;
        _sellButton.onClick.RemoveAllListeners();
        _cancelButton.onClick.RemoveAllListeners();
    }
}

/*
 * Displays one shop item with its sprite and price, a padlock or new badge depending on the
 * player's monstar level against the item's unlock level, and forwards taps to the buy callback or
 * a lock popup.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class ShopItemView : MonoBehaviour
{
    [SerializeField] private Text _singleCostLabel;
    [SerializeField] private Image _image;
    [SerializeField] private GameObject _singlePriceGroup;
    [SerializeField] private MonstarsLockIcon _monstarsLockIcon;
    [SerializeField] private Image _newBadge;

    private ShopItemData _itemData;
    private Action<ShopItemData> _onTapped;
    private MonstarModel _monstarModel;
    
    /// <summary>
    /// Registered once in Awake, so repeated Setup calls reuse the same listener.
    /// </summary>
    private void Awake()
    {
        GetComponent<Button>().onClick.AddListener(OnTapped);
    }

    public void Setup(ShopItemData shopItemData, Sprite itemSprite, Action<ShopItemData> onTapped, MonstarModel monstarModel)
    {
        _itemData = shopItemData;
        _onTapped = onTapped;
        _image.sprite = itemSprite;
        _monstarModel = monstarModel;

        // With unlock level 5: player level 6 shows neither icon, level 5 shows the new badge,
        // level 3 shows a padlock marked 5; an unlock level of 0 shows neither.
        if (_itemData.monstarUnlockLevel == 0 || monstarModel.monstarsLevel > _itemData.monstarUnlockLevel)
        {
            ShowPadLock(false);
            ShowNewBadge(false);
        }
        else if (monstarModel.monstarsLevel == _itemData.monstarUnlockLevel)
        {
            ShowPadLock(false);
            ShowNewBadge(true);
        }
        else
        {
            ShowPadLock(true, _itemData.monstarUnlockLevel);
            ShowNewBadge(false);
        }

        // Seasonal items show the badge whatever the level check decided.
        if(shopItemData.inSeason)
        {
            ShowNewBadge(true);
        }

        SetupPriceView(shopItemData);
    }

    private void ShowNewBadge(bool value)
    {
        _newBadge.gameObject.SetActive(value);
    }

    /// <summary>
    /// The default -1 leaves the icon's level as it was, as when hiding.
    /// </summary>
    private void ShowPadLock(bool value, int monstarLevel = -1)
    {
        if (monstarLevel != -1)
        {
            _monstarsLockIcon.Init(monstarLevel);
        }

        _monstarsLockIcon.gameObject.SetActive(value);
    }

    private void SetupPriceView(ShopItemData shopItemData)
    {
        _singlePriceGroup.SetActive(true);
        _singleCostLabel.text = shopItemData.cost.ToString();
    }

    public void SetAsTutorialItem()
    {
        _image.name = "ShopTutorialItem";
        ToggleEnabled(true);
    }

    public void ToggleEnabled(bool active)
    {
        GetComponent<Button>().interactable = active;
    }

    /// <summary>
    /// Taps at or above the unlock level go to the callback; lower levels raise the lock popup
    /// event instead.
    /// </summary>
    private void OnTapped()
    {
        if (_monstarModel.monstarsLevel >= _itemData.monstarUnlockLevel)
        {
            _onTapped.Invoke(_itemData);
        }
        else
        {
            Singleton<EventManager>.Instance.TriggerEvent(new ShowMonstarLockPopupEvent(_itemData.monstarUnlockLevel, "ShopItem"));
        }
    }
}

using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A prize won with a code: the item's picture (once its items bundle is loaded), name and quantity are shown and the
/// prize given (spoons to the spoons, anything else into the inventory); the continue button closes the view and
/// calls onAnimCompleted.
/// </summary>
public class PrizeResultView : MonoBehaviour
{
    [SerializeField] private Image _itemImage;
    [SerializeField] private Text _itemLabel;
    [SerializeField] private Text _quantityLabel;
    [SerializeField] private Button _continueButton;
    [SerializeField] private AudioClip _awardSound;

    private Action _onAnimCompleted;

    public void ShowItemRewardView(ItemType itemType, int itemID, int itemQuantity, GameModel gameModel, Action onAnimCompleted)
    {
        _onAnimCompleted = onAnimCompleted;

        ItemModel itemModel = gameModel.InventoryModel.GetItemModel(itemType, itemID);
        _itemLabel.text = itemModel.GetDisplayName();
        _quantityLabel.text = "x" + itemQuantity;
        LoadItemImage(itemModel);

        for (int i = 0; i < itemQuantity; i++)
        {
            if (itemType == ItemType.SPOON)
            {
                gameModel.CurrencyModelSpoons.AddCurrency(1);
            }
            else
            {
                gameModel.InventoryModel.AddItem(itemModel);
            }
        }

        Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _awardSound, 1f));
        _continueButton.onClick.AddListener(OnContinuePressed);
    }

    private void LoadItemImage(ItemModel itemModel)
    {
        string bundleName = string.Format("items-{0}", itemModel.GetSpriteFilePath().Split('/')[1]).ToLower();
        Singleton<AssetBundleManager>.Instance.LoadIndividualBundle(AssetBundleType.ITEMS, bundleName, () =>
        {
            _itemImage.sprite = ItemLoader.GetSprite(itemModel.GetSpriteFilePath());
        });
    }

    private void OnContinuePressed()
    {
        _continueButton.onClick.RemoveAllListeners();
        if (_onAnimCompleted != null)
        {
            _onAnimCompleted();
        }
        Destroy(gameObject);
    }
}

/*
 * Shows a buy confirmation for one item with its name, price and sprite, enabling confirm only
 * when the player can afford it. Both buttons go through Close, which plays the vanish animation,
 * drops the listeners Show added and runs the close callback; confirming then also runs the
 * purchase callback.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ShopConfirmationPopUp : MonoBehaviour
{
    [SerializeField] private Button _confirmButton;
    [SerializeField] private Button _cancelButton;
    [SerializeField] private Text _nameLabel;
    [SerializeField] private Text _roxLabel;
    [SerializeField] private Image _itemImage;
    [SerializeField] private Image _fadePanel;
    [SerializeField] private Transform _popUpGroup;

    private Action _onClose;

    public void Show(string itemName, int itemPrice, Sprite itemSprite, bool canAfford, Action onItemPurchased, Action onClose)
    {
        _onClose = onClose;

        AnimateAppear();

        _nameLabel.text = itemName;
        _roxLabel.text = itemPrice.ToString();
        _itemImage.sprite = itemSprite;

        // Close runs first, so onClose fires before onItemPurchased.
        _confirmButton.onClick.AddListener(delegate
        {
            Close();
            onItemPurchased();
        });

        _confirmButton.interactable = canAfford;
        _cancelButton.onClick.AddListener(Close);
        
        // Raises the cannot-buy tutorial; Close raises the event that ends the current repeating
        // tutorial.
        if (!canAfford)
        {
            Singleton<EventManager>.Instance.TriggerEvent(new TutorialEvent("tutorial_shop_cannot_buy_item"));
        }
    }

    public void Close()
    {
        Singleton<EventManager>.Instance.TriggerEvent(new EndCurrentRepeatingTutorialEvent());
        AnimateVanish();
        
        // Show adds fresh listeners each time, so removing them here keeps a later Show from
        // firing old callbacks as well.
        _confirmButton.onClick.RemoveAllListeners();
        _cancelButton.onClick.RemoveListener(Close);
        // _onClose must have been set by Show before Close runs.
        _onClose();
    }

    private string FormatItemName(ItemModel itemModel)
    {
        string itemName = itemModel.name;

        switch (itemModel.type)
        {
            case ItemType.DECORATION_DOOR:
                itemName = LocalizationManager.GetText(string.Format("room_{0}_door", itemModel.name.ToLower()));
                break;
            case ItemType.DECORATION_FLOOR:
                itemName = LocalizationManager.GetText(string.Format("room_{0}_floor", itemModel.name.ToLower()));
                break;
            case ItemType.DECORATION_WINDOW:
                itemName = LocalizationManager.GetText(string.Format("room_{0}_window", itemModel.name.ToLower()));
                break;
            case ItemType.DECORATION_WALL:
                itemName = LocalizationManager.GetText(string.Format("room_{0}_wall", itemModel.name.ToLower()));
                break;
        }

        return itemName;
    }

    /// <summary>
    /// Resets to a hidden group at 0.1 scale and a clear fade panel, then fades the panel to 0.2
    /// over 0.1s, shows the group and scales it to full size over 0.3s: about 0.4s in all.
    /// </summary>
    private void AnimateAppear()
    {
        _popUpGroup.gameObject.SetActive(false);
        _popUpGroup.localScale = Vector3.one * 0.1f;
        _fadePanel.DOFade(0, 0.01f);

        gameObject.SetActive(true);
        Sequence sequence = DOTween.Sequence();
        sequence.Append(_fadePanel.DOFade(0.2f, 0.1f));
        sequence.AppendCallback(delegate { _popUpGroup.gameObject.SetActive(true); });
        sequence.Append(_popUpGroup.DOScale(Vector3.one, 0.3f));
        sequence.Play();
    }

    /// <summary>
    /// Reverses the appear: shrink to 0.1 over 0.15s, hide the group, fade the panel out over
    /// 0.05s, then deactivate the whole object after about 0.2s.
    /// </summary>
    private void AnimateVanish()
    {
        Sequence sequence = DOTween.Sequence();
        sequence.Append(_popUpGroup.DOScale(Vector3.one * 0.1f, 0.15f));
        sequence.AppendCallback(delegate { _popUpGroup.gameObject.SetActive(false); });
        sequence.Append(_fadePanel.DOFade(0, 0.05f));
        sequence.OnComplete(delegate { gameObject.SetActive(false); });
        sequence.Play();
    }
}

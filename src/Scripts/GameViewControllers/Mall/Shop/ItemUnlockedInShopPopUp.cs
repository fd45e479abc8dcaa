/*
 * Pops up a panel announcing an unlocked item, showing its sprite and localized name, then closes
 * itself and runs the callback.
 */
using System;
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ItemUnlockedInShopPopUp : MonoBehaviour
{
    [SerializeField] private Animator _animator;
    [SerializeField] private Image _itemImage;
    [SerializeField] private Text _itemName;
    [SerializeField] private Button _okBtn;
    [SerializeField] private Transform _panel;

    private Action _onClosed;

    public void Setup(ItemModel itemModel, Action onClosed)
    {
        // Starting at zero scale lets the coroutine grow the panel in.
        _panel.localScale = Vector3.zero;
        _onClosed = onClosed;
        _itemImage.sprite = ItemLoader.GetSprite(itemModel.GetSpriteFilePath());
        _itemName.text = LocalizationManager.GetText(string.Format("room_{0}_wall", itemModel.name.ToLower()));
        gameObject.SetActive(true);
        StartCoroutine(PlayAnim());
    }

    /// <summary>
    /// Timeline: the grow starts at 0.4s, the shrink at 2.0s, and the object hides and onClosed
    /// runs at 2.6s.
    /// </summary>
    private IEnumerator PlayAnim()
    {
        yield return new WaitForSeconds(0.4f);
        _panel.DOScale(Vector3.one,0.3f);
        yield return new WaitForSeconds(1.6f);
        _panel.DOScale(Vector3.zero, 0.3f);
        yield return new WaitForSeconds(0.6f);
        gameObject.SetActive(false);

        if (_onClosed != null)
            _onClosed();
    }
}

/*
 * Shows one mailbox tab: its active or inactive look and an unread counter badge. The click
 * handler runs the owner's callback before SetActive, so the hide that callback can trigger does
 * not leave the clicked tab inactive. Init starts the tab inactive with its badge hidden.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class MailBoxPopUpTabView : MonoBehaviour
{
    [SerializeField] private Button _button;
    [SerializeField] private GameObject _notification;
    [SerializeField] private Text _counterLabel;
    [SerializeField] private Image _icon;
    [SerializeField] private Image _tabBackground;
    [SerializeField] private Color _tabActiveColor = Color.white;
    [SerializeField] private Color _tabInactiveColor = Color.white;

    [Header("On_Off params")]
    [SerializeField] private Sprite _tabActiveImg;
    [SerializeField] private Sprite _tabInactiveImg;

    public void Init(Action onClick)
    {
        _button.onClick.AddListener(() =>
        {
            onClick();
            SetActive();
        });

        _notification.SetActive(false);
        SetInactive();
    }

    public void SetActive()
    {
        _icon.color = _tabActiveColor;
        _tabBackground.sprite = _tabActiveImg;
    }

    public void SetInactive()
    {
        _icon.color = _tabInactiveColor;
        _tabBackground.sprite = _tabInactiveImg;
    }

    public void Destroy()
    {
        _button.onClick.RemoveAllListeners();
    }

    /// <summary>
    /// The label always shows the number, but the badge is visible only for amounts above zero.
    /// </summary>
    public void SetNotification(int newAmount)
    {
        _counterLabel.text = newAmount.ToString();
        if (newAmount > 0)
        {
            _notification.SetActive(true);
        }
        else
        {
            _notification.SetActive(false);
        }
    }
}

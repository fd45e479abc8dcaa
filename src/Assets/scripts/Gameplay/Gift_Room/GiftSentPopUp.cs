using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The gift room's notice that the gift went to the friend's mailbox; the room carries on once it is dismissed.
/// </summary>
public class GiftSentPopUp : MonoBehaviour
{
    [SerializeField] private Text _messageLabel = null;
    [SerializeField] private Button _okButton = null;

    private Action _onDismissed;

    public void Show(string friendName, Action onDismissed)
    {
        _onDismissed = onDismissed;
        _messageLabel.text = string.Format(LocalizationManager.GetText("ui_gift_room_gift_sent"), friendName);
        _okButton.onClick.AddListener(Dismiss);
        BackButtonManager.Instance.AddReceiver(Dismiss);
        gameObject.SetActive(true);
    }

    private void Dismiss()
    {
        _okButton.onClick.RemoveListener(Dismiss);
        BackButtonManager.Instance.RemoveReceiver(Dismiss);
        gameObject.SetActive(false);
        if (_onDismissed != null)
            _onDismissed();
    }
}

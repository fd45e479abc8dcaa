using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The gift room's notice that the chosen friend's mailbox holds as many gifts as it can take.
/// </summary>
public class MailboxFullPopUp : MonoBehaviour
{
    [SerializeField] private Text _messageLabel = null;
    [SerializeField] private Button _okButton = null;

    public void Show(string friendName)
    {
        _messageLabel.text = string.Format(LocalizationManager.GetText("ui_gift_room_mailbox_full"), friendName);
        _okButton.onClick.AddListener(Hide);
        BackButtonManager.Instance.AddReceiver(Hide);
        gameObject.SetActive(true);
    }

    private void Hide()
    {
        _okButton.onClick.RemoveListener(Hide);
        BackButtonManager.Instance.RemoveReceiver(Hide);
        gameObject.SetActive(false);
    }
}

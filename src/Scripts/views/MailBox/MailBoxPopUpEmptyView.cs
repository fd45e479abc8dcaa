using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The panel the mailbox shows in place of the tiles when the gifts tab or the friends tab has nothing to show.
/// </summary>
public class MailBoxPopUpEmptyView : MonoBehaviour
{
    [SerializeField] private Text _messageLabel;

    public void ShowNoGift()
    {
        Show("ui_mailbox_popup_no_gifts");
    }

    public void ShowNoFriend()
    {
        Show("ui_mailbox_popup_no_friends");
    }

    private void Show(string messageKey)
    {
        _messageLabel.text = LocalizationManager.GetText(messageKey);
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}

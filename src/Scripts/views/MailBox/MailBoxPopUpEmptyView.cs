using UnityEngine;

/// <summary>
/// The mailbox pop-up's message in place of an empty tab: no gift yet, or no friend yet.
/// </summary>
public class MailBoxPopUpEmptyView : MonoBehaviour
{
    [SerializeField] private GameObject _noGiftMessage;
    [SerializeField] private GameObject _noFriendMessage;

    public void ShowNoGift()
    {
        Show(_noGiftMessage);
    }

    public void ShowNoFriend()
    {
        Show(_noFriendMessage);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    private void Show(GameObject message)
    {
        _noGiftMessage.SetActive(message == _noGiftMessage);
        _noFriendMessage.SetActive(message == _noFriendMessage);
        gameObject.SetActive(true);
    }
}

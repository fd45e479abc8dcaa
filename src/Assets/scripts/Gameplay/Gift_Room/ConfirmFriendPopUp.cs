using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The gift room's pop up asking whether to send a gift to the friend tapped in the friend picker: the friend's entry
/// (name, thumbnail, bond and gifts sent today) with a button to choose the friend and one to go back to the picker.
/// </summary>
public class ConfirmFriendPopUp : GiftRoomFriendView
{
    [SerializeField]
    private Button _closeButton = null;

    public void Setup(string userID, MoshlingInfo friendInfo, MoshlingBondModel bondModel, int giftSendLimit, System.Action<MoshlingInfo> onFriendChosen, System.Action onDismissed)
    {
        base.Setup(friendInfo, bondModel, giftSendLimit, onFriendChosen);
        _closeButton.onClick.AddListener(() => onDismissed());
        gameObject.SetActive(true);
    }

    public override void Dispose()
    {
        base.Dispose();
        _closeButton.onClick.RemoveAllListeners();
        gameObject.SetActive(false);
    }
}

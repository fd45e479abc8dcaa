using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// What the gift room shows while the player has no friend to send gifts to: the player's own code, to share, a button
/// to enter a friend's code, and one to leave the room as the treehouse's return button does.
/// </summary>
public class AddFriendsPopUp : MonoBehaviour
{
    [SerializeField] private Text _codeLabel = null;
    [SerializeField] private Button _addFriendButton = null;
    [SerializeField] private Button _closeButton = null;

    public void Setup(string moshlingCode, TreehouseUI treehouseUI)
    {
        _codeLabel.text = moshlingCode;

        _addFriendButton.onClick.RemoveAllListeners();
        _addFriendButton.onClick.AddListener(() => EventManager.Instance.TriggerEvent(new ShowCodeEntryEvent()));

        _closeButton.onClick.RemoveAllListeners();
        _closeButton.onClick.AddListener(() =>
        {
            gameObject.SetActive(false);
            treehouseUI.ReturnToHouseButton.onClick.Invoke();
        });

        gameObject.SetActive(true);
    }
}

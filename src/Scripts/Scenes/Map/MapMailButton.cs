/*
 * Drives the map's mail button icon and unread counter from the game model, with an offline look.
 * Refresh sums three sources and swaps the sprite. SetOffLineMode hides the counter and tints the
 * icon.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class MapMailButton : MonoBehaviour
{
    [SerializeField] private Image _iconImage;
    [SerializeField] private Sprite _hasNewMailSprite;
    [SerializeField] private Sprite _noNewMailSprite;
    [SerializeField] private Color _offfLineColor = Color.white;

    [SerializeField] public GameObject mailCounterGroup;
    [SerializeField] public Text mailCounterLabel;

    [SerializeField] private GameObject _offfLineIcon;

    public Button button { get; private set; }

    private void Awake()
    {
        button = GetComponent<Button>();
        this.mailCounterGroup.SetActive(false);
    }

    public void Refresh(GameModel gameModel, FriendedController friendedController)
    {
        // Refresh always restores the online look first, so calling it after SetOffLineMode undoes
        // the tint.
        HideOffLineIcon();

        // Unread mail, inbox gifts and friend requests share one badge: 2 mails, 1 gift and 3
        // friend requests show "6".
        var count = gameModel.MoshiMailModel.UnreadMailCount
                    + gameModel.InventoryModel.GiftInbox.Count
                    + friendedController.usersWhoFriendedYou.Count;

        if (count == 0)
        {
            this.mailCounterGroup.SetActive(false);
            this._iconImage.sprite = this._noNewMailSprite;
        }
        else
        {
            this.mailCounterGroup.SetActive(true);
            this.mailCounterLabel.text = count.ToString();
            this._iconImage.sprite = this._hasNewMailSprite;
        }
    }

    public void SetOffLineMode()
    {
        // The sprite is left as the last Refresh set it; only the counter and the tint change.
        this.mailCounterGroup.SetActive(false);
        ShowOffLineIcon();

    }

    private void ShowOffLineIcon()
    {
        _offfLineIcon.SetActive(true);
        _iconImage.color = _offfLineColor;
    }

    private void HideOffLineIcon()
    {
        _offfLineIcon.SetActive(false);
        _iconImage.color = Color.white;

    }
}

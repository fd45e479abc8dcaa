/*
 * A friended tile has three faces: a front with the sender's name and portrait, an add-friend back
 * side, and a claimed back side. Clicking the front locks the pop-up UI and asks the
 * FriendedController to mark the user as redeemed. On success the entry leaves the controller
 * list, the badge drops, an AwardMonstarEvent of 50 fires, and the tile flips to the add-friend
 * side or the claimed side. Two flags record the current face so that OnEnable can restore it.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class MailBoxPopUpFriendedTile : MonoBehaviour
{
    [SerializeField]
    private Button _button;

    [Header("FriendedFrontSide")]
    [SerializeField]
    private Animator _friendedTileAnimator;

    [SerializeField]
    private Text _otherPlayerNameLabel;

    [SerializeField]
    private Text _addedYourMoshlingLabel;

    [SerializeField]
    private Image _otherPlayerPortrait;

    [Header("FriendedFlipSideAddFriend")]
    [SerializeField]
    private MailBoxPopUpAddFriendTile _addFriendTile;

    [Header("FriendedFlipSideGiftClaimed")]
    [SerializeField]
    private MailBoxPopUpClaimedTile _claimedTile;

    private GameModel _gameModel;
    private GiftModel _giftModel;
    private ItemModel _itemModel;
    private Action<MailBoxPopUpGiftTile> _onCollectGift;
    private bool _isTileFlipped;
    private bool _isTileAddFriend;

    private GiftCollectionController _giftingController;
    private MailBoxPopUpFriendView _mailBoxPopUpFriendView;
    private FriendedController _friendedController;
    private MoshlingInfo _moshlingInfo;

    /// <summary>
    /// The flipped flag is checked first because both flags are true after a friend is added, and
    /// the claimed face must win.
    /// </summary>
    private void OnEnable()
    {
        if (_isTileFlipped)
        {
            _friendedTileAnimator.SetBool("IsVisible", false);
            _claimedTile.AnimationSetVisibily(true);
        }
        else if(_isTileAddFriend)
        {
            _friendedTileAnimator.SetBool("IsVisible", false);
            _addFriendTile.AnimationSetVisibily(true);
        }
        else
        {
            _friendedTileAnimator.SetBool("IsVisible", true);
        }
    }

    public void Setup(GameModel gameModel, MoshlingInfo moshlingInfo, FriendedController friendedController, 
        MailBoxPopUpFriendView mailBoxPopUpFriendView)
    {
        _gameModel = gameModel;
        _friendedController = friendedController;

        _moshlingInfo = moshlingInfo;
        _mailBoxPopUpFriendView = mailBoxPopUpFriendView;

        _isTileFlipped = false;
        _isTileAddFriend = false;

        _otherPlayerNameLabel.text = moshlingInfo.moshlingName;
        _addedYourMoshlingLabel.text = LocalizationManager.GetText("ui_mailbox_popup_friended_tile_added_your_moshling");
        _otherPlayerPortrait.sprite = MoshlingLoader.GetThumbnail(moshlingInfo.filename);

        // The listener stays through the add-friend face and is removed only when the claimed face
        // is shown.
        _button.onClick.AddListener(OnTileClicked);
    }

    private void OnTileClicked()
    {
        // Clicks are dropped while any tile holds the lock. The lock is taken before either
        // request so that a second tap cannot start another.
        if (!_mailBoxPopUpFriendView.IsUILocked()) {
            _mailBoxPopUpFriendView.SetUILockStatus(true);
    
            if (!_isTileAddFriend) {
                HandleCollectReward();
            } else {
                _addFriendTile.OnAddFriendTileCliked();
            }
        }
    }

    private void HandleCollectReward()
    {
        Debug.Log("[MailBoxPopUpFriendedTile] HandleCollectReward");
        _friendedController.MarkUserWhoFriendedYouAsRedeemed(_moshlingInfo.code, HandleRewardRedeemedResponse);
    }

    private void HandleRewardRedeemedResponse(bool success)
    {
        Debug.Log("[MailBoxPopUpFriendedTile] HandleRewardRedeemedResponse");
        if (success) {
            // Removing the entry keeps the controller list and the badge in step, so the next
            // Reset builds no tile for this user.
            _friendedController.usersWhoFriendedYou.Remove(_moshlingInfo);
            _mailBoxPopUpFriendView.DecreaseNoficationAmount();
            Singleton<EventManager>.Instance.TriggerEvent(new AwardMonstarEvent(50, "BeingAddedByFriendly", () =>
                {
                    // do nothing
                }));

            // Offers the add-friend side only when this moshling is not already a friendly and the
            // friend limit has room; otherwise the reward shows as claimed.
            if (!_gameModel.MoshlingLibrary.IsInFriendlies(_moshlingInfo.code) && !_friendedController.IsFriendsAmountLimitReached()) {
                ShowAddFriendFlipSide();
            } else {
                ShowRewardClaimedSide();
            }
            // The 0.6 second delay keeps the UI locked while the flip plays; a failed request
            // unlocks at once.
            StartCoroutine(DelayedUIUnlock(0.6f));
        } else {
            _mailBoxPopUpFriendView.SetUILockStatus(false);
        }
    }

    private System.Collections.IEnumerator DelayedUIUnlock(float seconds)
    {
        yield return new WaitForSeconds(seconds);
        _mailBoxPopUpFriendView.SetUILockStatus(false);
    }

    private void ShowRewardClaimedSide()
    {
        _isTileFlipped = true;
        // The claimed face is final: listeners are removed and the button is disabled.
        _button.onClick.RemoveAllListeners();
        _button.enabled = false;
        _claimedTile.SetClaimedLabel(LocalizationManager.GetText("ui_mailbox_popup_monstars_tile_claimed"));

        _friendedTileAnimator.SetTrigger("FlipAndHide");
        _claimedTile.AnimationTriggerShow();
    }

    public string GetFriendlyTileCode()
    {
        return _addFriendTile.GetFriendlyTileCode();
    }

    private void ShowAddFriendFlipSide()
    {
        _isTileAddFriend = true;
        // The friend view's SetUILockStatus is passed in so the add-friend side can release the
        // lock after its own redemption.
        _addFriendTile.Setup(_moshlingInfo, _gameModel, _friendedController, OnFriendAdded, _mailBoxPopUpFriendView.SetUILockStatus);
        _friendedTileAnimator.SetTrigger("FlipAndHide");
        _addFriendTile.AnimationTriggerShow();
    }

    /// <summary>
    /// The add-friend side calls this with its portrait after a successful redemption. That image
    /// feeds the collection animation as a moshling, with the default id of -1.
    /// </summary>
    private void OnFriendAdded(Image friend)
    {
        _button.onClick.RemoveAllListeners();
        _button.enabled = false;
        _claimedTile.SetClaimedLabel(LocalizationManager.GetText("ui_mailbox_popup_new_friend_added"));

        _isTileFlipped = true;

        _addFriendTile.AnimationTriggerHide();
        _claimedTile.AnimationTriggerShow();

        _mailBoxPopUpFriendView.CollectItemAnimation(friend, true);
    }

    public void Destroy()
    {
        _button.onClick.RemoveAllListeners();
        // With a GameObject argument, this call resolves to Unity's static Object.Destroy, not to
        // this method.
        Destroy(gameObject);
    }
}

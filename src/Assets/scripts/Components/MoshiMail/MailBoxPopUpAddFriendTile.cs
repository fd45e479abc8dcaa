/*
 * Back face of a friended tile that offers to add the sender's moshling as a friend. Setup fills
 * the labels from a MoshlingInfo. A click adds a ShapeCodeRedeemer and asks it to redeem that
 * moshling's code, and ProcessReward handles the result. The caller locks the UI before the click,
 * and this tile releases the lock: at once on failure, or 0.6 seconds after a success so the flip
 * can play.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using System;

public class MailBoxPopUpAddFriendTile : MonoBehaviour
{
    [SerializeField]
    private Animator _animator;

    [SerializeField]
    private Text _friendNameLabel;

    [SerializeField]
    private Text _notYourFriendLabel;

    [SerializeField]
    private Image _friendPortrait;

    private GameModel _gameModel;
    private MoshlingInfo _moshlingInfo;
    private System.Action<Image> _onFriendAdded;
    private System.Action<bool> _setUILockStatus;
    private ShapeCodeRedeemer _shapeCodeRedeemer;
    private FriendedController _friendedController;

    public void Setup(MoshlingInfo moshlingInfo, GameModel gameModel, FriendedController friendedController, System.Action<Image> onFriendAdded, 
        System.Action<bool> setUILockStatus)
    {
        _gameModel = gameModel;
        _friendedController = friendedController;

        _moshlingInfo = moshlingInfo;
        _onFriendAdded = onFriendAdded;
        _setUILockStatus = setUILockStatus;

        _friendNameLabel.text = moshlingInfo.moshlingName;
        _notYourFriendLabel.text = LocalizationManager.GetText("ui_mailbox_popup_gift_tile_not_friend_yet");
        _friendPortrait.sprite = MoshlingLoader.GetThumbnail(moshlingInfo.filename);
    }

    /// <summary>
    /// Returns an empty string before Setup and after a successful add, because ProcessReward
    /// clears _moshlingInfo. The friend view relies on this to find a code whose tile is already
    /// offering the add.
    /// </summary>
    public string GetFriendlyTileCode()
    {
        if (_moshlingInfo != null) {
            return _moshlingInfo.code;
        }
        return "";
    }
    
    public void OnAddFriendTileCliked()
    {
        // A new ShapeCodeRedeemer is added to this GameObject on every click.
        _shapeCodeRedeemer = gameObject.AddComponent<ShapeCodeRedeemer>();
        _shapeCodeRedeemer.RequestFile(_moshlingInfo.code, _gameModel, ProcessReward);
    }

    private void ProcessReward(RedemptionResult redemptionResult, CodeEntryType codeType)
    {
        // The add needs both a SUCCESS status and a MOSHLING item type; any other result only
        // releases the lock.
        if (redemptionResult.status == RedemptionStatus.SUCCESS && redemptionResult.itemType == ItemType.MOSHLING) 
        {
            _friendedController.SaveFriendCodeAsAddedOnce(_moshlingInfo.code);

            // The counter is raised before the analytic, so the event carries the new total: a
            // count of 3 becomes 4, and 4 is sent.
            _gameModel.RedeemableEggModel.RedeemedUniqueMoshlings++;
            SendMoshlingRedeemedAnalytic(AnalyticNames.TotalUniqueCodeRedeemed, _gameModel.RedeemableEggModel.RedeemedUniqueMoshlings, codeType);
            _gameModel.MoshlingLibrary.UnlockNewMoshling(redemptionResult.itemID, _gameModel, false);
            _moshlingInfo = null;
            _onFriendAdded(_friendPortrait);
            StartCoroutine(DelayedUIUnlock(0.6f));
        }
        else
        {
            _setUILockStatus(false);
        }
    }

    private IEnumerator DelayedUIUnlock(float seconds)
    {
        yield return new WaitForSeconds(seconds);
        _setUILockStatus(false);
    }
    /// <summary>
    /// Sends the moshling redeemed analytic for given entry type
    /// </summary>
    private void SendMoshlingRedeemedAnalytic(AnalyticNames analyticName, int totalRedeemed, CodeEntryType entryType)
    {
        Singleton<EventManager>.Instance.TriggerEvent(new FacebookAnalyticEvent(analyticName, new System.Collections.Generic.Dictionary<string, object>
        {
            {"source", entryType.ToString()}
        }, totalRedeemed));
    }

    public void AnimationTriggerShow()
    {
        _animator.SetTrigger("FlipAndShow");
    }

    public void AnimationTriggerHide()
    {
        _animator.SetTrigger("FlipAndHide");
    }

    public void AnimationSetVisibily(bool isVisible)
    {
        _animator.SetBool("IsVisible", isVisible);
    }
}

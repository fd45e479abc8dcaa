/*
 * Owns the gift and friend controllers, initializes both in Init, and runs a two-stage mailbox
 * update. Gifts are fetched first, with their progress mapped onto 0 to 0.5. When the gift fetch
 * finishes, whether or not it succeeded, the friend fetch runs with its progress mapped onto 0.5
 * to 1.0, and then the caller's completion callback runs.
 */
using System;
using UnityEngine;

public class MailBoxController : MonoBehaviour
{
    [SerializeField] private GiftCollectionController _giftingController;
    [SerializeField] private FriendedController _friendedController;
    
    private Action _onUpdateMailBoxInfoCompleted;
    private Action<float> _onUpdateMailBoxInfoProgress;

    public GiftCollectionController GiftingController
    {
        get { return _giftingController; }
    }

    public FriendedController FriendedController
    {
        get { return _friendedController; }
    }

    // ==================================================
    public void Init(GameModel gameModel)
    {
        Debug.Log("[MailBoxController] Init ");
        _giftingController.Init(gameModel, FirebaseUtil.GiftController);
        _friendedController.Init(gameModel, FirebaseUtil.FriendedDataController);
    }
    
    // ==============================================================
    public void UpdateMailBoxInfo(Action<float> onUpdateMailBoxInfoProgress, Action onUpdateMailBoxInfoCompleted)
    {
        Debug.Log("[MailBoxController] UpdateMailBoxInfo");
        
        _onUpdateMailBoxInfoCompleted = onUpdateMailBoxInfoCompleted;
        _onUpdateMailBoxInfoProgress = onUpdateMailBoxInfoProgress;
        
        _giftingController.FetchGifts(OnFectGiftProgress, OnFetchGiftsCompleted);
    }
    
    //*************************************************************
    private void OnFectGiftProgress(float progress)
    {
        // For example, gift progress of 0.6 is reported as 0.3.
        _onUpdateMailBoxInfoProgress(progress * 0.5f); 
    }

    //************************************************
    private void OnFetchGiftsCompleted(bool isSuccess)
    {
        Debug.Log("[MailBoxController] OnFetchGiftsCompleted " + isSuccess);
        _onUpdateMailBoxInfoProgress(0.5f);
        // The friend fetch starts whatever the value of isSuccess, so a failed gift fetch still
        // lets the friend data update.
        _friendedController.FetchUsersWhoFriendedYou(OnFectFriendsProgress, OnFetchUsersWhoFriendedYouCompleted);
    }

    //********************************************
    private void OnFectFriendsProgress(float progress)
    {
        // For example, the friend fetch's opening 0.1 is reported as 0.55.
        _onUpdateMailBoxInfoProgress(0.5f + progress * 0.5f);
    }
    
    //****************************************************
    private void OnFetchUsersWhoFriendedYouCompleted(bool isSuccess)
    {
        Debug.Log("[MailBoxController] OnFetchUsersWhoFriendedYouCompleted isSuccess " + isSuccess);
        _onUpdateMailBoxInfoProgress(1.0f);
        // The completion callback must not be null. The success flag is only logged and is not
        // passed on.
        _onUpdateMailBoxInfoCompleted();
    }
}

/*
 * Loads the player's gift inbox through the Firebase gift controller, fills in who sent each gift,
 * and redeems gifts on request. After a fresh (non-cached) fetch, gifts whose sender matches none
 * of the player's custom moshlings are queued. They are resolved one at a time through
 * FriendlyInfoService, whose two callbacks each pop the head of the queue and call
 * ProcessMissingMoshlings again until the queue is empty. Progress is reported as 0.1 at the
 * start, 0.25 after the fetch, then rising toward 1 as senders resolve. CollectGift marks a gift
 * redeemed, grants the item, removes it from the inbox and reports back one frame later. Init must
 * run first, since it wires the model, the Firebase controller and the info service callbacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GiftCollectionController : MonoBehaviour
{
    private FirebaseGiftController _firebaseGiftController;
    private GameModel _gameModel;
    private List<GiftModel> _giftsWithUnknownSenders;
    private FriendlyInfoService _friendlyInfoService;
    /// <summary>
    /// Callbacks for the fetch in progress; each FetchGifts call replaces them.
    /// </summary>
    private Action<bool> _onFetchGiftCompleted;
    private Action<float> _onFetchGiftProgress;
    private GiftModel _giftCollected;
    private Action<bool> _onGiftCollected;
    /// <summary>
    /// Queue length when resolution began; the fixed denominator for the progress fraction.
    /// </summary>
    private int _totalGiftsSendersToFind;
    /// <summary>
    /// Set when a fetch finds a "googenheim" gift and cleared when a gift from that sender is
    /// collected.
    /// </summary>
    private bool _hasGoogenheimGift;

    public void Init(GameModel gameModel, FirebaseGiftController firebaseGiftController)
    {
        Debug.Log("[GiftingController] Init");
        _gameModel = gameModel;
        _firebaseGiftController = firebaseGiftController;
        _hasGoogenheimGift = false;
        // The service is added to this same GameObject, and its success and failure callbacks
        // drive the sender-resolution loop.
        _friendlyInfoService = gameObject.AddComponent<FriendlyInfoService>();
        _friendlyInfoService.Setup(HandleMoshlingDataObtained, HandleMoshlingDataDownloadFail);
    }

    public void FetchGifts(Action<float> onFetchGiftProgress, Action<bool> onFetchGiftsCompleted)
    {
        Debug.LogWarning("[GiftingController] FetchGifts");
        _onFetchGiftCompleted = onFetchGiftsCompleted;
        _onFetchGiftProgress = onFetchGiftProgress;
        _onFetchGiftProgress(0.1f);
        _firebaseGiftController.GetGifts(_gameModel.InventoryModel, _gameModel.ItemLibrary, HandleSuccess, HandleGetGiftsFail);
    }

    private void HandleGetGiftsFail(string errorMessage)
    {
        Debug.LogWarning("[GiftingController] HandleGetGiftsFail " + errorMessage);
        _gameModel.InventoryModel.GiftInbox = new List<GiftModel>();
        _onFetchGiftCompleted(false);
    }

    private void HandleSuccess()
    {
        // A cached response completes at once, skipping sender resolution.
        if (_firebaseGiftController.IsCachedResponse())
        {
            _onFetchGiftCompleted(true);
            return;
        }
        _onFetchGiftProgress(0.25f);
        _giftsWithUnknownSenders = GetGiftsWithUnknownSenders(_gameModel.InventoryModel.GiftInbox);
        _totalGiftsSendersToFind = _giftsWithUnknownSenders.Count;
        ProcessMissingMoshlings();
    }

    private void ProcessMissingMoshlings()
    {
        int count = _giftsWithUnknownSenders.Count;
        if (count == 0)
        {
            _onFetchGiftCompleted(true);
            return;
        }
        // Fraction of senders already resolved, mapped onto the range 0.25 to 1. For example, with
        // 4 to find and 3 left, p = 0.25 and progress = 0.25 + 0.1875 = 0.4375. The count == 0
        // check above prevents a zero denominator.
        float p = ((float)_totalGiftsSendersToFind - (float)count) / (float)_totalGiftsSendersToFind;
        _onFetchGiftProgress(0.25f + p * 0.75f);
        // Only the head is requested; the next request is sent from its callback, so lookups run
        // strictly one after another.
        _friendlyInfoService.RequestDetails(_giftsWithUnknownSenders[0].senderId);
    }

    private List<GiftModel> GetGiftsWithUnknownSenders(List<GiftModel> giftInbox)
    {
        List<MoshlingModel> myMoshlings = _gameModel.MoshlingLibrary.GetCustomMoshlings();
        List<GiftModel> giftsWithUnknownSenders = new List<GiftModel>();
        for (int i = 0; i < giftInbox.Count; i++)
        {
            string senderId = giftInbox[i].senderId;
            bool senderIsMine = false;
            for (int j = 0; j < myMoshlings.Count; j++)
            {
                // There is no break, so if several moshlings share the code, the last match
                // supplies the info.
                if (myMoshlings[j].moshlingInfo.code == senderId)
                {
                    senderIsMine = true;
                    giftInbox[i].SetMoshlingInfo(myMoshlings[j].moshlingInfo);
                }
            }
            if (!senderIsMine)
            {
                // The "googenheim" sender is never looked up; it gets a local placeholder
                // MoshlingInfo with id -1.
                if (senderId != "googenheim")
                {
                    giftsWithUnknownSenders.Add(giftInbox[i]);
                }
                else
                {
                    giftInbox[i].SetMoshlingInfo(new MoshlingInfo(-1, "Googenheim", false, 0, false, "", "", "", ""));
                    _hasGoogenheimGift = true;
                }
            }
        }
        return giftsWithUnknownSenders;
    }
    
    private void HandleMoshlingDataObtained(MoshlingInfo moshlingInfo)
    {
        // The reply is applied to the head because only one request is outstanding at a time.
        _giftsWithUnknownSenders[0].SetMoshlingInfo(moshlingInfo);
        _giftsWithUnknownSenders.RemoveAt(0);
        ProcessMissingMoshlings();
    }

    private void HandleMoshlingDataDownloadFail(string errorMessage)
    {
        Debug.Log("[GiftingController] Error : sender Id for a gift could not be found : " + errorMessage);
        // A gift whose sender cannot be found is dropped from the inbox. The fetch still goes on
        // and ends reporting true.
        _gameModel.InventoryModel.GiftInbox.Remove(_giftsWithUnknownSenders[0]);
        _giftsWithUnknownSenders.RemoveAt(0);
        ProcessMissingMoshlings();
    }

    public void CollectGift(GiftModel giftModel, Action<bool> onGiftCollected)
    {
        Debug.Log("[GiftingController] CollectGift");
        _giftCollected = giftModel;
        _onGiftCollected = onGiftCollected;
        if (giftModel.senderId == "googenheim")
        {
            _hasGoogenheimGift = false;
        }
        _firebaseGiftController.MarkGiftAsRedeemed(giftModel.transactionId, HandleGiftRedeemedResponse);
    }

    private void HandleGiftRedeemedResponse(bool success)
    {
        if (success)
        {
            if (_giftCollected.itemType == ItemType.MOSHLING)
            {
                // Moshling gifts are unlocked directly in the library; every other item type is
                // granted by raising an AwardItemEvent.
                _gameModel.MoshlingLibrary.UnlockNewMoshling(_giftCollected.itemId, _gameModel, true);
            }
            else
            {
                Singleton<EventManager>.Instance.TriggerEvent(new AwardItemEvent(_giftCollected.itemType, _giftCollected.itemId));
            }
            // This must run before _giftCollected is cleared, because GetGiftInboxIndex returns -1
            // when that field is null.
            RemoveGiftFromInbox(_giftCollected);
            Singleton<EventManager>.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.GiftOpened, new Dictionary<string, object>()));
        }
        else
        {
            CollectionError();
        }
        _giftCollected = null;
        StartCoroutine(DelayOnGiftCollected(success));
    }

    /// <summary>
    /// Wait for Unlock Moshling window to close with the timer and then open
    /// </summary>
    private IEnumerator DelayOnGiftCollected(bool success)
    {
        yield return new WaitForFixedUpdate(); // if I remove this frame the Unlock Screen shows on top of this one.
        _onGiftCollected(success);
    }

    private void CollectionError()
    {
        ErrorPopUpView errorPopUpView = Instantiate(Singleton<AssetBundleLibrary>.Instance.LoadErrorPopUpPrefab());
        errorPopUpView.transform.SetParent(transform, false);
        // The close callback does nothing, so the popup only informs the player.
        errorPopUpView.Setup("ui_save_generic_error_title", "ui_save_generic_error_body", delegate
        {
            return;
        });
    }

    private void RemoveGiftFromInbox(GiftModel giftCollected)
    {
        int giftInboxIndex = GetGiftInboxIndex(giftCollected);
        _gameModel.InventoryModel.GiftInbox.RemoveAt(giftInboxIndex);
    }

    private int GetGiftInboxIndex(GiftModel giftCollected)
    {
        int giftInboxIndex = -1;
        // The lookup checks the _giftCollected field rather than the parameter. It matches on
        // transactionId, not on object identity, and returns -1 when nothing matches.
        if (_giftCollected == null)
        {
            return giftInboxIndex;
        }
        for (int i = 0; i < _gameModel.InventoryModel.GiftInbox.Count; i++)
        {
            if (_gameModel.InventoryModel.GiftInbox[i].transactionId == giftCollected.transactionId)
                return i;
        }
        return giftInboxIndex;
    }

    public bool HasGoogenheimGift()
    {
        return _hasGoogenheimGift;
    }
}

/*
 * Handles gifts stored in Firebase under gifts/<recipient code>: checking inbox space, sending,
 * loading the player's inbox into the inventory and deleting redeemed gifts. Ids that the
 * FakeFriendController recognises are handled by it instead of the network, and each fetched inbox
 * also gets its gifts added. Fetching is limited by a static 10-minute window on server time.
 * Inside the window, GetGifts leaves the inventory as it is and reports success, and
 * IsCachedResponse says which case happened.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class FirebaseGiftController : MonoBehaviour
{
    /// <summary>
    /// A recipient can receive a gift only while their inbox holds fewer than 24 entries.
    /// </summary>
    private const int kGiftInboxLimit = 24;

    /// <summary>
    /// Static and rebuilt from a config text on every Awake, so the latest instance's controller
    /// serves all instances.
    /// </summary>
    private static FakeFriendController _fakeFriendController;
    private static Dictionary<string, string> _cachedResponses = new();
    private static DateTime _previousCacheStartTime;
    
    private int MINUTES_TO_CACHE = 10;
    
    private bool _isCachedResponse = false;
    private bool _isTimeToFetch = false;


    private void Awake()
    {
        _fakeFriendController = new FakeFriendController(Singleton<AssetBundleLibrary>.Instance.GetConfigText("jeremy"));
    }

    public void CanSendGift(string recipientId, Action<bool> responseHandler)
    {
        // Check to see if recipientId is a fake friend
        if (_fakeFriendController.IsFakeFriend(recipientId))
        {
            _fakeFriendController.CanSendGift(responseHandler);
            return;
        }
        
        Debug.Log("[FirebaseGiftController] CanSendGift");

        ReadDataRequestREST request = new ReadDataRequestREST(this, FirebaseUtil.AuthController.credentials, (string rawJsonValue) =>
        {
            int inboxSize = 0;
            
            if (!string.IsNullOrEmpty(rawJsonValue) && rawJsonValue != "null")
            {
                // Count is the number of gift keys under the recipient, so 24 stored gifts gives
                // false.
                inboxSize = SimpleJSON.JSON.Parse(rawJsonValue).Count;
            }
            
            responseHandler(inboxSize < kGiftInboxLimit);
        }, (error) => 
        {
            Debug.LogErrorFormat("Failed to retrieve inbox size : {0}", error);
            // A failed read is treated as an empty inbox, so the send is allowed.
            int inboxSize = 0;
            responseHandler(inboxSize < kGiftInboxLimit);
        });
        request.SetPath("gifts/" + recipientId);
        request.PerformRequest();
    }
    
    public void SendGift(string recipientId, ItemType itemType, int itemID, Action<bool> responseHandler)
    {
        // Check to see if recipientId is a fake friend
        if (_fakeFriendController.IsFakeFriend(recipientId))
        {
            _fakeFriendController.SendGift(itemType, itemID, responseHandler);
            return;
        }
        
        Debug.Log("[FirebaseGiftController] SendGift");

        string saveLocation = "gifts/" + recipientId;
        // The key is a generated timestamp and the value is sender code|item type number|item id,
        // so sender ABC, type 2 and item 15 give ABC|2|15. GiftModel.Parse receives this key and
        // value on fetch.
        string postData = "{" + String.Format("\"{0}\":\"{1}|{2}|{3}\"", AppUtils.GenerateTimestamp(), FirebaseUtil.AuthController.credentials.moshlingCode, (int)itemType, itemID) + "}";

        WriteDataRequestREST request = new WriteDataRequestREST(this, FirebaseUtil.AuthController.credentials,
            success: () => {
                responseHandler(true);
            },
            error: (error) => {
                responseHandler(false);
            });
        request.SetData(saveLocation, postData);
        request.PerformRequest();
    }
    
    public void GetGifts(InventoryModel itemInventory, ItemLibrary itemLibrary, Action onSuccess, Action<string> onFail)
    {
        Debug.Log("[FirebaseGiftController] GetGifts");
        // Reset before RefreshCaching so that a fetch happens only when that call opens a new
        // window.
        _isTimeToFetch = false;

        RefreshCaching();
    
        if (_isTimeToFetch)
        {
            Debug.Log("[FirebaseGiftController] _isTimeToFetch");
            ReadDataRequestREST request = new ReadDataRequestREST(this, FirebaseUtil.AuthController.credentials, (string rawJsonValue) =>
            {
                _isCachedResponse = false;
                List<GiftModel> giftInbox = new List<GiftModel>();
                
                if (!string.IsNullOrEmpty(rawJsonValue) && rawJsonValue != "null")
                {
                    JSONNode node = SimpleJSON.JSON.Parse(rawJsonValue);

                    foreach (var str in node.Keys)
                    {
                        // Each key and value pair becomes one GiftModel. The whole list then
                        // replaces the inventory's previous inbox.
                        giftInbox.Add(GiftModel.Parse(str, node[str].Value));
                    }
                }
            
                itemInventory.GiftInbox = giftInbox;
            
                // Add fake friend gift data to the inbox
                _fakeFriendController.GetGifts(itemInventory, itemLibrary);

                onSuccess();
            }, (error) => 
            {
                Debug.LogErrorFormat("Failed to retrieve inbox : {0}", error);
                onFail(error);
            });
            request.SetPath("gifts/" + FirebaseUtil.AuthController.credentials.moshlingCode);
            request.PerformRequest();
            
        }
        else
        {
            // Inside the window, the inventory keeps whatever the last fetch put there.
            Debug.Log($"<color=cyan>Returning Cached response</color>");
            _isCachedResponse = true;
            onSuccess();
        }
    }
    
    public void MarkGiftAsRedeemed(string giftId, Action<bool> responseHandler)
    {
        Debug.Log("[FirebaseGiftController] MarkGiftAsRedeemed");
        
        // Check to see if giftId is from a fake friend
        if (_fakeFriendController.IsGiftFromFakeFriend(giftId))
        {
            _fakeFriendController.MarkGiftAsRedeemed(giftId, responseHandler);
            return;
        }

        DeleteDataRequestREST request = new DeleteDataRequestREST(this, FirebaseUtil.AuthController.credentials,
            success: () => {
                responseHandler(true);
            },
            error: (error) => {
                responseHandler(false);
            });
        // Deletes gifts/<own code>/<giftId>, the same key GetGifts parsed.
        request.SetData($"gifts/{FirebaseUtil.AuthController.credentials.moshlingCode}/{giftId}");
        request.PerformRequest();
    }

    private void RefreshCaching()
    {
        // The first call after start always fetches, because the static start time begins at
        // DateTime's minimum. Later calls fetch once more than 10 minutes have passed since the
        // last window opened.
        if (_previousCacheStartTime.AddMinutes(MINUTES_TO_CACHE) < DateTimeController.ServerTime)
        {
            Debug.Log("[FirebaseGiftController] RefreshCaching");
            _cachedResponses.Clear();
            _isTimeToFetch = true;
            _previousCacheStartTime = DateTimeController.ServerTime;
        }
    }
    
    public bool IsCachedResponse()
    {
        return _isCachedResponse;
    }
}

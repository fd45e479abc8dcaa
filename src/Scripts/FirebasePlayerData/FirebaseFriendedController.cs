/*
 * Tracks friend additions in Firebase, keyed by moshling code. Adding a friend writes the caller's
 * own code as a key under friends/<friendId>, reading lists the keys under the caller's own node,
 * and redeeming deletes one key. The read result is held in a static list shared by all instances
 * for 10 minutes of server time. IsCachedResponse tells whether the last read came from that
 * cache.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;


public class FirebaseFriendedController : MonoBehaviour
{
    private int MINUTES_TO_CACHE = 10;

    private static DateTime _previousCacheStartTime;
    private static List<string> _cachedResponse;
    
    private Action<List<string>> _onUsersWhoFriendedYouSuccess;
    private bool _isCachedResponse = false;


    public void MarkFriendAsAdded(string friendId, Action<bool> responseHandler)
    {
        Debug.Log("[FirebaseFriendedController] MarkFriendAsAdded");

        // Writes {"<own code>":"1"} under the friend's node, so the friend later sees this
        // player's code among their keys. The reader uses only the key.
        string saveLocation = "friends/" + friendId;
        string postData = "{" + String.Format("\"{0}\":\"{1}\"", FirebaseUtil.AuthController.credentials.moshlingCode, 1) + "}";
            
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
    
    public void GetUsersWhoFriendedYou(Action<List<string>> onSuccess, Action<string> onFail)
    {
        Debug.LogWarning("[FirebaseFriendedController] GetUsersWhoFriendedYou");

        // Kept so the asynchronous read can deliver its result. A second call before the first
        // returns replaces it.
        _onUsersWhoFriendedYouSuccess = onSuccess;
        
        RefreshCaching();
        
        if (_cachedResponse == null)
        {
            _isCachedResponse = false;
            Debug.Log("[FirebaseFriendedController] Doing Firebase call");
            ReadDataRequestREST request = new ReadDataRequestREST(this, FirebaseUtil.AuthController.credentials, OnReadUsersWhoFriendedYou, onFail);
            request.SetPath("friends/" + FirebaseUtil.AuthController.credentials.moshlingCode);
            request.PerformRequest();
        }
        else
        {
            Debug.Log("[FirebaseFriendedController] Using Cache data");
            _isCachedResponse = true;
            onSuccess(_cachedResponse);
        }
    }

    public bool IsCachedResponse()
    {
        return _isCachedResponse;
    }

    private void RefreshCaching()
    {
        // The static start time begins at DateTime's minimum, so the first call always clears the
        // cache. After that it clears once more than 10 minutes have passed since the last clear,
        // counted from the clear and not from the fetch.
        if (_previousCacheStartTime.AddMinutes(MINUTES_TO_CACHE) < DateTimeController.ServerTime)
        {
            Debug.Log("[FirebaseFriendedController] RefreshCaching");
            _cachedResponse = null;
            _previousCacheStartTime = DateTimeController.ServerTime;
        }
    }
    
    private void OnReadUsersWhoFriendedYou(string rawJsonValue)
    {
        Debug.Log("[FirebaseFriendedController] OnReadUsersWhoFriendedYou");

        List<string> rawResponse = new List<string>();
        
        if (!string.IsNullOrEmpty(rawJsonValue) && rawJsonValue != "null")
        {
            JSONNode node = SimpleJSON.JSON.Parse(rawJsonValue);

            foreach (var str in node.Keys)
            {
                rawResponse.Add(str);
            }
        }

        // An empty list is cached too, so a player with no entries is not read again until the
        // window ends.
        _cachedResponse = rawResponse;
        _onUsersWhoFriendedYouSuccess(rawResponse);

    }
    
    public void MarkUserWhoFriendedYouAsRedeemed(string otherUserId, Action<bool> responseHandler)
    {
        Debug.Log("[FirebaseFriendedController] MarkUserWhoFriendedYouAsRedeemed");
        
        // Deletes friends/<own code>/<otherUserId>. The cached list is left as it is.
        string saveLocation = string.Format("friends/{0}/{1}", FirebaseUtil.AuthController.credentials.moshlingCode, otherUserId);
        
        DeleteDataRequestREST request = new DeleteDataRequestREST(this, FirebaseUtil.AuthController.credentials,
            success: () => {
                responseHandler(true);
            },
            error: (error) => {
                responseHandler(false);
            });
        request.SetData(saveLocation);
        request.PerformRequest();
    }
}

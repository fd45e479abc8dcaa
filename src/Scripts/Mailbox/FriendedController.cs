/*
 * Records the friend codes the player has added, and loads profile details for the users who added
 * the player. Added codes live in one comma-separated persisted string, which Init reads and each
 * new code rewrites. FetchUsersWhoFriendedYou gets user IDs from the Firebase controller and caps
 * them at 24. It then requests each profile in turn through FriendlyInfoService, whose success and
 * failure callbacks both drop the head of the queue and move on. Progress goes to 0.1, then 0.25,
 * then rises toward 1 as the queue empties. Init must run before any other call.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using Random = UnityEngine.Random;
using System;

public class FriendedController : MonoBehaviour
{
    /// <summary>
    /// Once the number of known friendlies reaches this value, IsFriendsAmountLimitReached returns
    /// true.
    /// </summary>
    private const int MAX_FRIEND_AMOUNT = 100;
    /// <summary>
    /// The most user IDs whose details are fetched in one update; any beyond this are dropped.
    /// </summary>
    private const int MAX_DISPLAY_AMOUNT = 24;
    
    /// <summary>
    /// Codes already recorded, restored from and written back to persistence as one comma-separated
    /// string.
    /// </summary>
    private List<string> _friendYouAlreadyAddedOnce = new List<string>();
    /// <summary>
    /// Public list of the profiles loaded by the last non-cached fetch.
    /// </summary>
    public List<MoshlingInfo> usersWhoFriendedYou = new List<MoshlingInfo>();
    
    private FirebaseFriendedController _firebaseFriendedController;
    private Action<bool> _onUsersWhoFriendedYouCompleted;
    private Action<float> _onUsersWhoFriendedYoProgress;
    /// <summary>
    /// Queue of IDs still to look up; index 0 is always the one currently being requested.
    /// </summary>
    private List<string> _unknownUsersWhoFriendedYou = new List<string>();
    /// <summary>
    /// Queue length when processing starts, used as the progress denominator.
    /// </summary>
    private int     _totalMissingInfoToFind;
    private FriendlyInfoService _friendlyInfoService;
    private MoshlingLibrary _moshlingLibrary;

    public bool IsFriendsAmountLimitReached()
    {
        Debug.Log("[FriendedController] HisFriendsAmountLimitReached");
        int knownFriendsAmount = _moshlingLibrary.GetFriendliesAmount();
        // Each call that finds the limit reached, for example at 100 or more known friendlies,
        // fires the friend-limit analytics event again.
        if(knownFriendsAmount >= MAX_FRIEND_AMOUNT)
        {
            Singleton<EventManager>.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.FriendLimitReached, new Dictionary<string, object>(), knownFriendsAmount));  

            return true;
        }
        return false;
    }

    //******************************************************************
    public void Init(GameModel gameModel, FirebaseFriendedController firebaseFriendedController)
    {
        Debug.Log("[FriendedController] Init");
        
        _firebaseFriendedController = firebaseFriendedController;
        _moshlingLibrary = gameModel.MoshlingLibrary;
        DeserializeFriendYouAlreadyAddedOnce();
        
        _friendlyInfoService = gameObject.AddComponent<FriendlyInfoService>();
        // The two callbacks given here drive the lookup queue through ProcessMissingMoshlingsInfo.
        _friendlyInfoService.Setup(HandleMoshlingDataObtained, HandleMoshlingDataDownloadFail);
    }
    
    // ==========================================================================
    private void DeserializeFriendYouAlreadyAddedOnce()
    {
        string friendAsAddedOnceStr = PersistanceSystem.GetValueFor(PersistanceKey.FRIEND_ADDED_ONCE);

        if (!string.IsNullOrEmpty(friendAsAddedOnceStr))
        {
            // Splits the persisted string back into codes; for example, "A,B" gives A and B.
            string[] codeArray = friendAsAddedOnceStr.Split(',');
            
            for (int i = 0; i < codeArray.Length; i++)
            {
                _friendYouAlreadyAddedOnce.Add(codeArray[i]);
            }
        }
    }

    //****************************************************************
    public void SaveFriendCodeAsAddedOnce(string code)
    {
        Debug.LogWarning("[FriendedController] SaveFriendCodeAsAddedOnce" + code);
        
        // Codes containing a hyphen are treated as trading cards and are never recorded.
        if (code.Contains("-"))
        {
            // this is a trading card. skip
            Debug.Log("[FriendedController] This is a tradinc card!");
            return;
        }
        
        // A code is recorded only once; repeats do nothing. The remote mark is sent without
        // waiting, and the local list and persisted string update whether or not it succeeds.
        if (!_friendYouAlreadyAddedOnce.Contains(code))
        {
            
            
            _firebaseFriendedController.MarkFriendAsAdded(code, (success) =>
            {
                Debug.Log("[FriendedController] MarkFriendAsAdded  success" + success);
            });
            
            _friendYouAlreadyAddedOnce.Add(code);
          
            SerializeFriendYouAlreadyAddedOnce();
        }
    }

    // =============================================================================
    private void SerializeFriendYouAlreadyAddedOnce()
    {
        StringBuilder friendAsAddedOnceStrBdr = new StringBuilder();
        
        for (int i = 0; i < _friendYouAlreadyAddedOnce.Count; i++)
        {
            friendAsAddedOnceStrBdr.Append(_friendYouAlreadyAddedOnce[i]);
            friendAsAddedOnceStrBdr.Append(",");
        }
        
        // Drops the trailing comma, so A and B give "A,B," and then "A,B". The list is never empty
        // here, because this only runs right after an Add.
        friendAsAddedOnceStrBdr.Remove(friendAsAddedOnceStrBdr.Length - 1, 1);
        
        PersistanceSystem.PersistData(PersistanceKey.FRIEND_ADDED_ONCE, friendAsAddedOnceStrBdr.ToString());
    }
    
    // ==========================================================================
    public void FetchUsersWhoFriendedYou(Action<float> onUsersWhoFriendedYoProgress, Action<bool> onUsersWhoFriendedYouCompleted)
    {
        Debug.LogWarning("[FriendedController] FetchUsersWhoFriendedYou");
        _onUsersWhoFriendedYouCompleted  = onUsersWhoFriendedYouCompleted;
        _onUsersWhoFriendedYoProgress    = onUsersWhoFriendedYoProgress;
        
        // Both callbacks are invoked directly, so the caller must pass non-null ones.
        _onUsersWhoFriendedYoProgress(0.1f);
        
        _firebaseFriendedController.GetUsersWhoFriendedYou(HandleGetUsersWhoFriendedYouSuccess, HandleGetUsersWhoFriendedYouFail);
    }

    //********************************************************
    private void HandleGetUsersWhoFriendedYouFail(string errorMessage)
    {
        Debug.LogError("[FriendedController] " + errorMessage);
        _unknownUsersWhoFriendedYou.Clear();
        usersWhoFriendedYou.Clear();
        _onUsersWhoFriendedYouCompleted(false);
    }
    
    //*******************************************************
    private void HandleGetUsersWhoFriendedYouSuccess(List<string> usersList)
    {
        Debug.Log("[FriendedController] HandleGetUsersWhoFriendedYouSuccess ");
        // A cached response finishes as a success without touching either list, so
        // usersWhoFriendedYou keeps the profiles from the previous fetch.
        if (!_firebaseFriendedController.IsCachedResponse())
        {
            _unknownUsersWhoFriendedYou.Clear();
            usersWhoFriendedYou.Clear();

            // Clearing first empties the old list object. The field then refers to usersList
            // itself, so later removals also shrink the list that was passed in.
            _unknownUsersWhoFriendedYou = usersList;
            _onUsersWhoFriendedYoProgress(0.25f);
            
            _totalMissingInfoToFind = _unknownUsersWhoFriendedYou.Count;
            Debug.LogWarning("[FriendedController] _totalMissingInfoToFind " + _totalMissingInfoToFind);
            if (_totalMissingInfoToFind > MAX_DISPLAY_AMOUNT)
            {
                Debug.LogWarning("[FriendedController] TOO MUCH USER ADDED YOU");
                
                Singleton<EventManager>.Instance.TriggerEvent(
                    new FacebookAnalyticEvent(
                        AnalyticNames.TooMuchUserAddedPlayer,
                        new Dictionary<string, object>
                        {
                            {"TooMuchUserAddedPlayer", _totalMissingInfoToFind}
                        }
                    )
                );
                // For example, with 30 IDs this removes 6 starting at index 24, keeping the first
                // 24, and the denominator becomes 24.
                _unknownUsersWhoFriendedYou.RemoveRange(MAX_DISPLAY_AMOUNT, (_totalMissingInfoToFind - MAX_DISPLAY_AMOUNT));
                _totalMissingInfoToFind = _unknownUsersWhoFriendedYou.Count;
            }
            Debug.LogWarning("[FriendedController] _totalMissingInfoToFind " + _totalMissingInfoToFind);
            ProcessMissingMoshlingsInfo();
        }
        else
        {
            _onUsersWhoFriendedYouCompleted(true);
        }
    }
    
    //***************************************************
    private void ProcessMissingMoshlingsInfo()
    {
        // Called again after each lookup finishes, so the requests run one after another rather
        // than in parallel.
        int processLeftAmount = _unknownUsersWhoFriendedYou.Count;
        
        if (processLeftAmount == 0)
        {
            _onUsersWhoFriendedYouCompleted(true);
        }
        else
        {
            // process processed  - processLeft / processTotal 
            float userInfoLoadingProgress = (float)(_totalMissingInfoToFind - processLeftAmount) / (float)_totalMissingInfoToFind;
            _onUsersWhoFriendedYoProgress(0.25f + userInfoLoadingProgress * 0.75f);
            
            _friendlyInfoService.RequestDetails(_unknownUsersWhoFriendedYou[0]);
        }        
    }
    
    // ========================================================
    private void HandleMoshlingDataDownloadFail(string errorMessage)
    {
        Debug.Log("[FriendedController] Error : user Id could not be found : " + errorMessage);
        // A failed lookup is dropped without adding a profile, so one missing user does not stall
        // the queue.
        _unknownUsersWhoFriendedYou.RemoveAt(0);
        ProcessMissingMoshlingsInfo();
    }
        
    // ==========================================================
    private void HandleMoshlingDataObtained(CustomMoshlingInfo moshlingInfo)
    {
        usersWhoFriendedYou.Add(moshlingInfo);
        _unknownUsersWhoFriendedYou.RemoveAt(0);
        ProcessMissingMoshlingsInfo();
    }

    public void MarkUserWhoFriendedYouAsRedeemed(string otherUserId, Action<bool> onRewardResponseHandler)
    {
        _firebaseFriendedController.MarkUserWhoFriendedYouAsRedeemed(otherUserId, onRewardResponseHandler);
    }
}

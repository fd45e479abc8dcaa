/*
 * Applies the game-side effects of a successful code redemption and sends the related analytics.
 * For moshlings, a three-character code counts as a regular redemption. Any other length counts as
 * a unique code and is saved with the friend controller. Both kinds increment a persisted counter
 * and then raise a hatch event. Other prizes raise a prize reward event that carries
 * onAnimComplete. Every success then records the code on the game model, saves user data, sends
 * analytics and calls onProcessComplete. Init must run first so the model and friend controller
 * are set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class RedemptionCodeProcessor : MonoBehaviour
{
    private GameModel _gameModel;
    private FriendedController _friendedController;
    public void Init(GameModel gameModel, FriendedController friendedController)
    {
        _gameModel = gameModel;
        _friendedController = friendedController;
    }

    public void ProcessReward(RedemptionResult redemptionResult, CodeEntryType codeType, string code, Action onProcessComplete = null, Action onAnimComplete = null)
    {
        // Non-success results are ignored entirely, and neither callback is called.
        if (redemptionResult.status == RedemptionStatus.SUCCESS)
        {
            if (redemptionResult.itemType == ItemType.MOSHLING)
            {
                // Length decides the kind: a 3-character code counts as regular and an 8-character
                // code counts as unique.
                if (code.Length == 3)
                {
                    // Incrementing through the property persists the counter, and the analytic
                    // below is sent with the new total.
                    _gameModel.RedeemableEggModel.RedeemedRegularMoshlings++;
                    SendMoshlingRedeemedAnalytic(AnalyticNames.TotalRegularCodeRedeemed, _gameModel.RedeemableEggModel.RedeemedRegularMoshlings, codeType);
                    SendRedeemedCodeAnalytic(code);
                }  
                else
                {
                    _friendedController.SaveFriendCodeAsAddedOnce(code);
                    _gameModel.RedeemableEggModel.RedeemedUniqueMoshlings++;
                    SendMoshlingRedeemedAnalytic(AnalyticNames.TotalUniqueCodeRedeemed, _gameModel.RedeemableEggModel.RedeemedUniqueMoshlings, codeType);
                }
                HatchMoshling(redemptionResult);
            }
            else
            {
                ChestRedeemedAnalytics(redemptionResult);
                // onAnimComplete is forwarded only on this branch, so moshling redemptions never
                // invoke it.
                Singleton<EventManager>.Instance.TriggerEvent(new ShowPrizeRewardEvent(redemptionResult.itemType, redemptionResult.itemID, redemptionResult.itemQuantity, onAnimComplete));
            }
            // Recording and saving happen after the reward events are raised and before
            // onProcessComplete runs.
            _gameModel.AddRedeemedCode(code, codeType);
            FirebaseUtil.SaveController.SaveUserDataNow(false);
            SendRedemptionAnalytics(code, codeType);
            Singleton<EventManager>.Instance.TriggerEvent(new AnalyticViewEvent("code_entry_popup", false));

            if (onProcessComplete != null)
            {
                onProcessComplete.Invoke();
            }
        }
    }

    private void ChestRedeemedAnalytics(RedemptionResult redemptionResult)
    {
        if (redemptionResult.itemType == ItemType.TREASURE_CHEST)
        {
            Debug.Log("[RedemptionCodeProcessor] ChestRedeemedAnalytics");
            // Only treasure chest prizes are counted here, and the chest ID is sent as a string.
            Singleton<EventManager>.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.TreasureChestRedeemed, new Dictionary<string, object>() { { "chest-id", redemptionResult.itemID.ToString() } }));
        }
    }

    private void HatchMoshling(RedemptionResult result)
    {
        Singleton<EventManager>.Instance.TriggerEvent(new MoshlingRedeemedEvent(result.itemID, null));
    }

    private void SendMoshlingRedeemedAnalytic(AnalyticNames analyticName, int totalRedeemed, CodeEntryType entryType)
    {
        Singleton<EventManager>.Instance.TriggerEvent(new FacebookAnalyticEvent(analyticName, new Dictionary<string, object>() { { "source", entryType.ToString() } }, (float)totalRedeemed));
    }

    private void SendRedeemedCodeAnalytic(string redeemedCode)
    {
        Dictionary<string, object> dictionary = new Dictionary<string, object>();
        dictionary.Add("code", redeemedCode);
        Singleton<EventManager>.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.GENERAL_CODE_REDEEMED, dictionary));
    }

    private void SendRedemptionAnalytics(string code, CodeEntryType codeType)
    {
        SendFacebookAnalytic(code, codeType);
        SendAnalyticSummaryData(true);

    }

    private void SendFacebookAnalytic(string code, CodeEntryType entryType)
    {
        if (entryType == CodeEntryType.ONE_USE_CARD)
        {
            int redeemedCards = _gameModel.RedeemedCardCodes.Count;
            // The count is read after AddRedeemedCode has run in ProcessReward.
            Singleton<EventManager>.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.CardRedeemed,new Dictionary<string, object>(), (float)redeemedCards));
        }
        else
        {
            Singleton<EventManager>.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.AttemptRedeem, new Dictionary<string, object>() { { "code", code }, {"length", code.Length }, {"scene", SceneManager.GetActiveScene().name} }));
        }
    }

    private void SendAnalyticSummaryData(bool codeRedeemed)
    {
        // ProcessReward passes true here, since it is reached only on success.
        Singleton<EventManager>.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.Summary, new Dictionary<string, object>() { { "successful_code_entered", codeRedeemed } }));
    }
}

/*
 * Checks a one-use card code in stages, each ending in a single call of the stored onComplete: the
 * player's own redeemed codes, then the code's format, then the RedemptionService's count of
 * redemptions, then a web lookup of the prize in a coroutine. RedeemCode keeps the code and
 * callback in fields that the later stages read, so one component handles one redemption at a
 * time, and a new call replaces them. Only a lookup that finds a prize marks the code redeemed
 * with the service.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Networking;

// A trading card's one-use code (groups of letters and digits joined by '-'): refused when this player already
// redeemed it or anyone did (the redemption service counts its redemptions), else the card's prize is looked up
// online (a moshling, furniture or food) and the code redeemed with the service.
public class TradingCardCodeRedeemer : MonoBehaviour
{
    /// <summary>
    /// At least two groups are needed: "AB12-CD34" matches, while "AB12CD34" (no dash), "AB--CD"
    /// (empty group) and "AB_CD" do not.
    /// </summary>
    private static readonly Regex CARD_CODE_FORMAT = new Regex("^[A-Za-z0-9]+(-[A-Za-z0-9]+)+$");

    private string _code;
    private Action<RedemptionResult> _onComplete;

    public void RedeemCode(string code, GameModel gameModel, Action<RedemptionResult> onComplete)
    {
        Debug.Log("[TradingCardCodeRedeemer] RedeemCode : " + code);
        _code = code;
        _onComplete = onComplete;

        // This check needs no network, so a code the player already used is refused before
        // anything is sent.
        if (gameModel.RedeemedCardCodes.Contains(code))
        {
            Complete(RedemptionStatus.ALREADY_REDEEMED_BY_PLAYER);
        }
        else if (!CARD_CODE_FORMAT.IsMatch(code))
        {
            Complete(RedemptionStatus.INVALID_CODE_INCORRECT_FORMAT);
        }
        else
        {
            // If the count request fails, the result is SERVICE_ERROR with no items.
            GetRedemptionService().RequestRedemptionCount(code, OnRedemptionCountObtained, () => Complete(RedemptionStatus.SERVICE_ERROR));
        }
    }

    private void OnRedemptionCountObtained(int redemptionCount)
    {
        // Any earlier redemption, by anyone, makes the code used.
        if (redemptionCount > 0)
        {
            Complete(RedemptionStatus.ALREADY_REDEEMED_BY_OTHER);
        }
        else
        {
            StartCoroutine(RequestCardPrizeRoutine());
        }
    }

    private IEnumerator RequestCardPrizeRoutine()
    {
        // The code fills the placeholder in UrlValues.MOSHLING_GET_URL.
        UnityWebRequest request = UnityWebRequest.Get(string.Format(UrlValues.MOSHLING_GET_URL, _code));
        yield return request.SendWebRequest();

        RedemptionResult redemptionResult = new RedemptionResult();

        // A 404 is not treated as a service fault. It means a well-formed code with no prize, so
        // it is caught by the next branch.
        if (request.isNetworkError || (request.isHttpError && request.responseCode != 404))
        {
            Debug.LogError("[TradingCardCodeRedeemer] RequestCardPrize : " + request.responseCode + " " + request.error);
            redemptionResult.status = RedemptionStatus.SERVICE_ERROR;
        }
        else if (request.responseCode == 404)
        {
            redemptionResult.status = RedemptionStatus.INVALID_CODE_CORRECT_FORMAT;
        }
        else
        {
            JSONNode json = JSON.Parse(request.downloadHandler.text);

            // The keys are tried in this order and only the first one present gives the prize,
            // always a quantity of 1; a reply with none of them counts as an unknown code.
            if (json["specificMoshling"] != null)
            {
                redemptionResult.AddItem(ItemType.MOSHLING, json["specificMoshling"]["id"].AsInt, 1);
            }
            else if (json["furnitureItem"] != null)
            {
                redemptionResult.AddItem(ItemType.FURNITURE, json["furnitureItem"]["id"].AsInt, 1);
            }
            else if (json["foodItem"] != null)
            {
                redemptionResult.AddItem(ItemType.FOOD, json["foodItem"]["id"].AsInt, 1);
            }
            else
            {
                redemptionResult.status = RedemptionStatus.INVALID_CODE_CORRECT_FORMAT;
            }

            // Only a result still at SUCCESS after an item is added marks the code used with the
            // service.
            if (redemptionResult.status == RedemptionStatus.SUCCESS)
            {
                GetRedemptionService().RedeemCode(_code);
            }
        }

        // The callback runs once, whatever the lookup's outcome.
        _onComplete(redemptionResult);
    }

    private RedemptionService GetRedemptionService()
    {
        // Reusing an attached service, or adding one on first use, means every stage talks to the
        // same RedemptionService component.
        RedemptionService redemptionService = GetComponent<RedemptionService>();
        return redemptionService != null ? redemptionService : gameObject.AddComponent<RedemptionService>();
    }

    /// <summary>
    /// This is for outcomes decided before any prize lookup, so the result carries only a status
    /// and no items.
    /// </summary>
    private void Complete(RedemptionStatus status)
    {
        RedemptionResult redemptionResult = new RedemptionResult();
        redemptionResult.status = status;
        _onComplete(redemptionResult);
    }
}

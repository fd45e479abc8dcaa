/*
 * Redeems retail codes written as a fixed prefix followed by a number; the codes config maps each
 * number to a treasure chest ID. The code table and this player's used numbers are loaded lazily
 * on the first RedeemCode call and then cached. A new redemption adds its number to that list and
 * writes the whole list back as a comma-separated string. The result is delivered synchronously
 * through onComplete.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SimpleJSON;
using UnityEngine;

public class RetailerCodeRedeemer : MonoBehaviour
{

    private const string RETAIL_CODE_START = "retail_code_";
    private List<int> _alreadyRedeemedRetailCodes;
    /// <summary>
    /// Maps a retail code number to a chest ID; it stays null until ParseRetailerCodes first runs.
    /// </summary>
    private Dictionary<int, int> _retailersCode;

    public bool IsRetailCode(string code)
    {
        return code.StartsWith(RETAIL_CODE_START);
    }

    private void ParseRetailerCodes()
    {
        if(_retailersCode == null)
        {
            _retailersCode = new Dictionary<int, int>();

            JSONArray codes = JSON.Parse(VersionManager.GetConfig(VersionID.codes))["retailers"].AsArray;

            for (int i = 0; i < codes.Count; i++)
            {
                // A number listed twice in the retailers array makes Add throw.
                _retailersCode.Add(codes[i]["code"].AsInt, codes[i]["chest_id"].AsInt);
            }
        }
    }

    public void RedeemCode(string code, GameModel gameModel, Action<RedemptionResult> onComplete)
    {
        Debug.Log("[RetailerCodeRedeemer]  RedeemCode : "+code);
        RedemptionResult redemptionResult = new RedemptionResult();

        ParseRetailerCodes();
        GetAlreadyRedeemedCodes();

        int retailCodeNum;
        // The prefix is 12 characters, so retail_code_42 yields 42. Callers should check
        // IsRetailCode first, because a shorter string makes Substring throw. A failed parse
        // leaves 0, so non-numeric codes and the number 0 both take the invalid branch.
        int.TryParse(code.Substring(RETAIL_CODE_START.Length), out retailCodeNum);

        if (retailCodeNum != 0)
        {
            if(_retailersCode.ContainsKey(retailCodeNum))
            {

                if (IsCodeAlreadyRedeemed(retailCodeNum))
                {
                    redemptionResult.status = RedemptionStatus.ALREADY_REDEEMED_BY_PLAYER;
                }
                else
                {
                    redemptionResult.status = RedemptionStatus.SUCCESS;
                    redemptionResult.AddItem(ItemType.TREASURE_CHEST, _retailersCode[retailCodeNum], 1);

                    // The number is recorded and persisted at once, so a second attempt with it
                    // returns ALREADY_REDEEMED_BY_PLAYER.
                    _alreadyRedeemedRetailCodes.Add(retailCodeNum);
                    PersistRedeemedCodes();
                }
            }
            else
            {
                Debug.LogWarning("[RetailerCodeRedeemer]  RedeemCode : The Treasure ID is missing from Library !");
                // A well-formed number that is absent from the config gets the same status as a
                // malformed code.
                redemptionResult.status = RedemptionStatus.INVALID_CODE_INCORRECT_FORMAT;
            }
        }
        else
        {
            Debug.LogWarning("[RetailerCodeRedeemer]  RedeemCode : INVALID_CODE_INCORRECT_FORMAT !");
            redemptionResult.status = RedemptionStatus.INVALID_CODE_INCORRECT_FORMAT;
        }

        onComplete(redemptionResult);
    }

    private void GetAlreadyRedeemedCodes()
    {
        if(_alreadyRedeemedRetailCodes == null)
        {
            _alreadyRedeemedRetailCodes = new List<int>();
            string alreadyRedeemedCodesString = PersistanceSystem.GetValueFor(PersistanceKey.REDEEMED_RETAILED_CODES);

            if (!String.IsNullOrEmpty(alreadyRedeemedCodesString))
            {
                string[] codes = alreadyRedeemedCodesString.Split(',');
                for (int i = 0; i < codes.Length; i++)
                {
                    // Each comma-separated piece must parse as an integer, otherwise int.Parse
                    // throws.
                    _alreadyRedeemedRetailCodes.Add(int.Parse(codes[i]));
                }
            }
        }
    }

    private bool IsCodeAlreadyRedeemed(int retailCodeNum)
    {
        for (int i = 0; i < _alreadyRedeemedRetailCodes.Count; i++)
        {
            if (_alreadyRedeemedRetailCodes[i] == retailCodeNum)
                return true;
        }
        return false;
    }


    private void PersistRedeemedCodes()
    {
        Debug.Log("[RetailerCodeRedeemer] PersistRedeemedCodes");

        StringBuilder sb = new StringBuilder();

        // A comma goes only between entries, so [5, 42] is written as 5,42 with no trailing comma.
        for (int i = 0; i < _alreadyRedeemedRetailCodes.Count; i++)
        {
            if (i > 0)
                sb.Append(',');

            sb.Append(_alreadyRedeemedRetailCodes[i]);
        }

        PersistanceSystem.PersistData(PersistanceKey.REDEEMED_RETAILED_CODES, sb.ToString());
    }

}

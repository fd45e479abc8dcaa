/*
 * Looks up a code with a web request and turns the JSON reply into a RedemptionResult. A custom
 * moshling entry is first registered in the moshling library and is rewarded only if that ID was
 * not already unlocked. Specific moshling, furniture and food entries each set the result
 * directly. RequestFile stores the callback in a field, so a second request made before the first
 * finishes replaces it for both. The callback receives CUSTOM_MOSHLING as the entry type.
 */
using SimpleJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class ShapeCodeRedeemer : MonoBehaviour
{
    private GameModel _gameModel;
    private Action<RedemptionResult, CodeEntryType> _onComplete;

    public void RequestFile(string code, GameModel gameModel, Action<RedemptionResult, CodeEntryType> onComplete)
    {
        _gameModel = gameModel;
        _onComplete = onComplete;
        StartCoroutine(RequestFileRoutine(code));
    }

    private IEnumerator RequestFileRoutine(string code)
    {
        Debug.Log("[ShapeCodeRedeemer] RequestFileRoutine");

        UnityWebRequest request = UnityWebRequest.Get(string.Format(UrlValues.MOSHLING_GET_URL, code));
        request.disposeDownloadHandlerOnDispose = true;
        yield return request.SendWebRequest();

        RedemptionResult redemptionResult = new RedemptionResult();

        // On a network or HTTP error the callback still runs, with a result that holds no item and
        // a default status.
        if (request.isNetworkError || request.isHttpError)
        {
            Debug.LogError("[ShapeCodeRedeemer] request error " +request.error);
        }
        else
        {
            Debug.Log("[ShapeCodeRedeemer] Received");

            JSONNode json = JSON.Parse(request.downloadHandler.text);

            // If it is a Custom Moshling
            if(json["customMoshling"] != null)
            {
                // The custom moshling is added to the library before the unlock check, using the
                // ID that AddCustomMoshling returns.
                int customMoshlingUniqueID = ParseCustomMoshling(json["customMoshling"],code);
                if(!_gameModel.MoshlingLibrary.HasUnlockedMoshling(customMoshlingUniqueID))
                { 
                    redemptionResult.AddItem(ItemType.MOSHLING, customMoshlingUniqueID, 1);
                }
                else
                {
                    redemptionResult.status = RedemptionStatus.ALREADY_REDEEMED_CODE;
                }
                // A RedemptionService component is attached and given the code whether or not the
                // moshling was new.
                gameObject.AddComponent<RedemptionService>().RedeemCode(code);
            }

            // These blocks run in order, and each AddItem replaces the previous item and sets
            // status to SUCCESS. When several keys are present, the last one (food) wins.
            if (json["specificMoshling"] != null)
            {
                int uniqueID = json["specificMoshling"]["id"].AsInt;
                redemptionResult.AddItem(ItemType.MOSHLING, uniqueID, 1);
            }

            if (json["furnitureItem"] != null)
            {
                int uniqueID = json["furnitureItem"]["id"].AsInt;
                redemptionResult.AddItem(ItemType.FURNITURE, uniqueID, 1);
            }
            if (json["foodItem"] != null)
            {
                int uniqueID = json["foodItem"]["id"].AsInt;
                redemptionResult.AddItem(ItemType.FOOD, uniqueID, 1);
            }
        }

        _onComplete(redemptionResult, CodeEntryType.CUSTOM_MOSHLING);
    }



    private int ParseCustomMoshling(JSONNode customMoshlingNode, string code)
    {
        string uniqueName = customMoshlingNode["name"].Value;
        int speciesID1 = customMoshlingNode["species1"].AsInt;
        int speciesID2 = customMoshlingNode["species2"].AsInt;
        // The reply's model value is shifted up by one, so 0 becomes model ID 1.
        int modelID = customMoshlingNode["moshling"].AsInt+1;
        int colorMapID = customMoshlingNode["colorMap"].AsInt;
        // Only the first entry of the likes array and of the dislikes array is used.
        int favouriteFood = customMoshlingNode["likes"][0].AsInt;

        int dislikedFood = customMoshlingNode["dislikes"][0].AsInt;

        return _gameModel.MoshlingLibrary.AddCustomMoshling(uniqueName, speciesID1, speciesID2, modelID, colorMapID, favouriteFood, dislikedFood, code);  
    }
}

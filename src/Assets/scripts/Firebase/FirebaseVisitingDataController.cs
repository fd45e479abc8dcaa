/*
 * Fetches another player's "preview" and "visiting" sub-folders under "moshlingdata/<code>" and
 * turns them into result objects for visiting that player's house. Both result kinds are kept in
 * static dictionaries keyed by moshling code and shared by every instance. Only results that pass
 * IsReceivedDataValid are cached. The caches are cleared together once ten minutes of server time
 * have passed since the last clearing, a check made only when a preview is requested. The current
 * code and callbacks sit in fields between a request and its result handler, so a handler reports
 * against whatever those fields hold when the response arrives.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class FirebaseVisitingDataController : MonoBehaviour
{
    /// <summary>
    /// Static, so a cached entry outlives the instance that fetched it until RefreshCaching clears
    /// it.
    /// </summary>
    private static readonly Dictionary<string, VisitingPreviewDataCloudResult> _cachedPreviewResponses = new Dictionary<string, VisitingPreviewDataCloudResult>();
    private static readonly Dictionary<string, VisitingDataCloudResult> _cachedVisitingResponses = new Dictionary<string, VisitingDataCloudResult>();

    private const int MINUTES_TO_CACHE = 10;
    /// <summary>
    /// Starts as DateTime's default, so the first RefreshCaching call always clears and stamps the
    /// current server time.
    /// </summary>
    private static DateTime _previousCacheStartTime;

    private string _visitingMoshlingCode;
    private Action<VisitingPreviewDataCloudResult> _onPreviewSuccess;
    private Action<VisitingDataCloudResult> _onVisitingSuccess;
    private Action<string> _onFail;

    private void RefreshCaching()
    {
        // E.g. with caching started at 10:00 server time, a call at 10:09 keeps the entries, and
        // one at 10:11 clears both dictionaries and restarts the window at 10:11.
        if (_previousCacheStartTime.AddMinutes(MINUTES_TO_CACHE) < DateTimeController.ServerTime)
        {
            Debug.Log("[FirebaseVisitingDataController] RefreshCaching");
            _cachedPreviewResponses.Clear();
            _cachedVisitingResponses.Clear();
            _previousCacheStartTime = DateTimeController.ServerTime;
        }
    }

    public void LoadVisitingPreviewDataFromCloud(string visitingMoshlingCode, Action<VisitingPreviewDataCloudResult> onSuccess, Action<string> onFail)
    {
        Debug.Log("[FirebaseVisitingDataController] LoadVisitingPreviewDataFromCloud");
        RefreshCaching();
        
        _visitingMoshlingCode = visitingMoshlingCode;
        _onPreviewSuccess = onSuccess;
        _onFail = onFail;

        if (!_cachedPreviewResponses.ContainsKey(_visitingMoshlingCode))
        {
            // The lambda captures this call's arguments and writes them back into the fields
            // before handling, so the result goes to this request's code and callbacks even if
            // another load changed the fields meanwhile.
            ReadDataRequestREST readRequest = new ReadDataRequestREST(this, FirebaseUtil.AuthController.credentials, rawJsonValue =>
            {
                _visitingMoshlingCode = visitingMoshlingCode;
                _onPreviewSuccess = onSuccess;
                _onFail = onFail;
                OnReadVisitingPreviewDataResult(rawJsonValue);
            }, onFail);
            readRequest.SetPath("moshlingdata/" + visitingMoshlingCode + "/preview");
            readRequest.PerformRequest();
        }
        else
        {
            Debug.Log("[FirebaseVisitingDataController] Using Cached Value");
            // A cache hit calls back at once, before this method returns.
            _onPreviewSuccess(_cachedPreviewResponses[_visitingMoshlingCode]);
        }
    }

    private void OnReadVisitingPreviewDataResult(string rawJsonValue)
    {
        Debug.Log("[FirebaseVisitingDataController] OnReadVisitingPreviewDataResult");
        if (!string.IsNullOrEmpty(rawJsonValue) && rawJsonValue != "null")
        {
            Dictionary<PersistanceKey, string> deserializeCloudData = FirebaseUtil.DeserializeLoadedCloudData(rawJsonValue);
            // A missing TOTAL_MOSHLINGS becomes -1 and a missing MONSTARS an empty string, and
            // both fail IsReceivedDataValid below.
            VisitingPreviewDataCloudResult visitingPreviewDataCloudResult = new VisitingPreviewDataCloudResult
                (
                    _visitingMoshlingCode,
                    ParseDataToInt(GetDeserializeString(PersistanceKey.TOTAL_MOSHLINGS, deserializeCloudData)),
                    GetDeserializeString(PersistanceKey.MONSTARS, deserializeCloudData)
                );
                       
            if (visitingPreviewDataCloudResult.IsReceivedDataValid())
            {
                // Indexer assignment overwrites any earlier entry for the same code.
                _cachedPreviewResponses[_visitingMoshlingCode] = visitingPreviewDataCloudResult;
                _onPreviewSuccess(visitingPreviewDataCloudResult);
            }
            else
            {
                Debug.LogError("[FirebaseVisitingDataController] visitingPreviewDataCloudResult : Only partial data found");
                // Partial data and an absent node report the same localization key.
                _onFail("ui_cloud_collection_data_error_no_collection_data");
            }
        }
        else
        {
            _onFail("ui_cloud_collection_data_error_no_collection_data");
        }
    }

    public void LoadVisitingDataFromCloud(string visitingMoshlingCode, Action<VisitingDataCloudResult> onSuccess, Action<string> onFail)
    {
        Debug.Log("[FirebaseVisitingDataController] LoadVisitingDataFromCloud");
        // No cache refresh here; visiting entries are cleared only when a preview request triggers
        // RefreshCaching.
        _visitingMoshlingCode = visitingMoshlingCode;
        _onVisitingSuccess = onSuccess;
        _onFail = onFail;

        if (!_cachedVisitingResponses.ContainsKey(_visitingMoshlingCode))
        {
            ReadDataRequestREST readRequest = new ReadDataRequestREST(this, FirebaseUtil.AuthController.credentials, OnReadVisitinDataResult, onFail);
            readRequest.SetPath("moshlingdata/" + visitingMoshlingCode + "/visiting");
            readRequest.PerformRequest();
        }
        else
        {
            Debug.Log("[FirebaseVisitingDataController] LoadVisitingDataFromCloud : Using Cached Value");
            // A cache hit calls back at once, before this method returns.
            onSuccess(_cachedVisitingResponses[_visitingMoshlingCode]);
        }
    }

    private void OnReadVisitinDataResult(string rawJsonValue)
    {
        Debug.Log("[FirebaseVisitingDataController] OnReadVisitinDataResult");
        if (!string.IsNullOrEmpty(rawJsonValue) && rawJsonValue != "null")
        {
            Dictionary<PersistanceKey, string> deserializeCloudData = FirebaseUtil.DeserializeLoadedCloudData(rawJsonValue);

            VisitingDataCloudResult visitingDataCloudResult = new VisitingDataCloudResult(
                _visitingMoshlingCode,
                GetDeserializeString(PersistanceKey.MOSHLING_DATA_2, deserializeCloudData),
                GetDeserializeString(PersistanceKey.FAVOURITE_MOSHLING, deserializeCloudData),
                GetDeserializeString(PersistanceKey.SUPER_MOSHLING_EGGS, deserializeCloudData),
                GetDeserializeString(PersistanceKey.ADOPTED_MOSHLING_REDEMPTIONS, deserializeCloudData),
                GetDeserializeString(PersistanceKey.CUSTOM_MOSHLINGS, deserializeCloudData),
                GetDeserializeString(PersistanceKey.TREEHOUSE_MODEL, deserializeCloudData),
                GetDeserializeString(PersistanceKey.TREEHOUSE_MOSHLINGS, deserializeCloudData),
                GetDeserializeString(PersistanceKey.EQUIPPED_HOME_COLOUR, deserializeCloudData),
                ParseDataToInt(GetDeserializeString(PersistanceKey.TOTAL_FLOORS, deserializeCloudData))
                );
                  

            if (visitingDataCloudResult.IsReceivedDataValid())
            {
                // Dictionary.Add throws ArgumentException if the code is already cached, e.g. when
                // two requests for the same code were both sent before either response.
                _cachedVisitingResponses.Add(_visitingMoshlingCode, visitingDataCloudResult);
                _onVisitingSuccess(visitingDataCloudResult);
            }
            else
            {
                Debug.LogError("[FirebaseVisitingDataController] visitingDataCloudResult : Only partial data found");
                _onFail("ui_cloud_collection_data_error_no_collection_data");
            }
        }
        else
        {
            _onFail("ui_cloud_collection_data_error_no_collection_data");
        }
    }

    private static int ParseDataToInt(string addionnalData)
    {
        // Missing or empty values map to -1, the marker both result classes treat as missing;
        // non-numeric text makes int.Parse throw.
        if(string.IsNullOrEmpty(addionnalData))
        {
            return -1;
        }
        return int.Parse(addionnalData);
    }

    private string GetDeserializeString(PersistanceKey persistanceKey, Dictionary<PersistanceKey, string> deserializeCloudData)
    {
        // Missing keys give an empty string rather than null, which the validity checks reject in
        // the same way.
        if (!deserializeCloudData.ContainsKey(persistanceKey))
        {
            return "";
        }
        return deserializeCloudData[persistanceKey];
    }
}

/*
 * Shared helpers for the cloud-save backend: static slots for the backend controllers, parsing of
 * a loaded save JSON, and a process-wide flag for whether PATCH requests can be used. Save JSON
 * keys that are integers are treated as PersistanceKey values and decompressed, and any other key
 * holds additional data. TestForPatchRequestMethodSupport sets the flag from the OS string, and
 * SetPatchRequestMethodHasUnsupported can clear it later.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using SimpleJSON;

public class FirebaseUtil
{
    public static FirebaseAuthController AuthController;
    public static FirebaseSaveController SaveController;
    public static FirebaseVisitingDataController VisitingController;
    public static FirebaseGiftController GiftController;
    public static FirebaseFriendedController FriendedDataController;
    public static FirebaseGoogenheimController FirebaseGoogenheimController;

    private static bool _isPatchRequestMethodSupported = false;

    /// <summary>
    /// Each integer key is cast to PersistanceKey without checking that it is defined, and its
    /// value goes through CloudDataCompression.GetDecompressedValue. The first entry for a key
    /// wins, and non-integer keys are left for DeserializeLoadedAddionnalData.
    /// </summary>
    public static Dictionary<PersistanceKey, string> DeserializeLoadedCloudData(string saveJSON)
    {
        Debug.Log("[FirebaseUtil] DeserializeLoadedCloudData");
        Dictionary<PersistanceKey, string> savedCloudData = new Dictionary<PersistanceKey, string>();
        JSONNode rootNode = JSON.Parse(saveJSON);

        foreach (string key in rootNode.Keys)
        {
            int keyNumber = GetKeyNumber(key);

            if (keyNumber != -1)//Was a decompressed key
            {
                PersistanceKey persistanceKey = (PersistanceKey)keyNumber;
                string valueString = rootNode[key].Value;

                if(!savedCloudData.ContainsKey(persistanceKey))
                {
                    savedCloudData.Add(persistanceKey, CloudDataCompression.GetDecompressedValue(persistanceKey, valueString));
                }
            }
        }

        return savedCloudData;
    }

    /// <summary>
    /// Strips the surrounding double quotes and parses an integer, returning -1 otherwise. A key
    /// that is literally "-1" therefore also counts as additional data.
    /// </summary>
    private static int GetKeyNumber(string key)
    {
        key = key.TrimStart(new char[] { '\"' });
        key = key.TrimEnd(new char[] { '\"' });

        int number;

        if (int.TryParse(key, out number))
        {
            return number;
        }

        return -1;
    }

    /// <summary>
    /// Returns the value of the last non-integer key in the JSON, or "" when there is none.
    /// </summary>
    public static string DeserializeLoadedAddionnalData(string saveJSON)
    {
        string valueString = "";
        JSONNode rootNode = JSON.Parse(saveJSON);

        foreach (string key in rootNode.Keys)
        {
            int keyNumber = GetKeyNumber(key);
            if (keyNumber == -1)//Was an additional data
            {
                valueString = rootNode[key].Value;
            }
        }

        return valueString;
    }

    /// <summary>
    /// Starts from supported and turns the flag off only when the OS string contains "API-". The
    /// two characters after it are read as the Android API level: "API-19" gives 19 and stays
    /// supported, while "API-18" is marked unsupported. If those characters don't parse, apiNumber
    /// stays 0 and is also marked unsupported.
    /// </summary>
    public static void TestForPatchRequestMethodSupport()
    {
        Debug.Log("[FirebaseUtil] TestForPatchRequestMethodSupport");
        _isPatchRequestMethodSupported = true;
        string osVersionString = SystemInfo.operatingSystem;
        string testString = "API-";

        Debug.Log("[FirebaseUtil] operatingSystem " + osVersionString);
        if (osVersionString.Contains(testString))
        {
            int index = osVersionString.IndexOf(testString, 0) + testString.Length;
            int apiNumber;

            int.TryParse(osVersionString.Substring(index, 2), out apiNumber); 
            Debug.LogWarning("[FirebaseUtil] Android API number : " + apiNumber);

            if (apiNumber <= 18) // Before Android KitKat
            {
                SetPatchRequestMethodHasUnsupported();
            }
        }
            
        Debug.LogWarning("[FirebaseUtil] _isPatchRequestMethodSupported : " + _isPatchRequestMethodSupported);
    }

    public static bool IsPatchRequestMethodSupported()
    {
        return _isPatchRequestMethodSupported;
    }

    /// <summary>
    /// Sends an analytics event with the OS string before clearing the flag, and each call sends
    /// another event.
    /// </summary>
    public static void SetPatchRequestMethodHasUnsupported()
    {
        Singleton<EventManager>.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.PatchRequestMethodSupport, 
            new Dictionary<string, object>() { { "PatchRequestMethodNOTSupported", SystemInfo.operatingSystem} }));
        _isPatchRequestMethodSupported = false;
    }
}

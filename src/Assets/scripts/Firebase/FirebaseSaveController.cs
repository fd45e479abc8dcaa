/*
 * Saves and restores the player's persisted values to a per-player node
 * "moshlingdata/<moshlingCode>" in Firebase. A save gathers keys from PersistanceSystem.CloudKeys,
 * either all of them or only those listed as changed since the last save. It compresses each value
 * and files it under a "visiting", "preview" or "backup" sub-folder, so other players can read
 * just the first two. A completed save clears the change list and schedules the next automatic
 * save one hour ahead of server time, the date that AutoSaveUserData checks. Loading merges the
 * three sub-folders back into one key map for PersistanceSystem. Init must run before saving,
 * since the save path and error pop-up use the model and canvas it stores.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Networking;

public class FirebaseSaveController : MonoBehaviour
{
    //Which data is used for visiting other's houses
    private readonly List<PersistanceKey> _dataUsedForVisiting;
    //Which data is used for previewing a moshling
    private readonly List<PersistanceKey> _dataUsedForPreview;

    private GameModel _gameModel;
    private Canvas _popUpcanvas;

    /// <summary>
    /// Callbacks of the pending LoadAllDataFromCloud, kept in fields because OnReadSaveBackupResult
    /// only receives the data; a second load before the first returns replaces them.
    /// </summary>
    Action _onLoadDataSuccess;
    Action<string> _onLoadDataFail;

    /// <summary>
    /// Mirrors HAS_SAVED_ALL_ONCE; while false, the next online AutoSaveUserData uploads every
    /// cloud key.
    /// </summary>
    private bool _hasSavedAllDataOnce;

    public FirebaseSaveController()
    {
        // Keys in this list are written under "visiting", the sub-folder
        // FirebaseVisitingDataController reads; this list is checked before the preview list when
        // a folder is chosen.
        _dataUsedForVisiting = new List<PersistanceKey>() 
        { 
            PersistanceKey.MOSHLING_DATA_2, 
            PersistanceKey.FAVOURITE_MOSHLING,
            PersistanceKey.SUPER_MOSHLING_EGGS,
            PersistanceKey.ADOPTED_MOSHLING_REDEMPTIONS,
            PersistanceKey.CUSTOM_MOSHLINGS,
            PersistanceKey.TREEHOUSE_MODEL, 
            PersistanceKey.TREEHOUSE_MOSHLINGS, 
            PersistanceKey.EQUIPPED_HOME_COLOUR, 
            PersistanceKey.TOTAL_FLOORS,
            PersistanceKey.SAVE_DATA_DATE
        };
        _dataUsedForPreview = new List<PersistanceKey>()
        {
            PersistanceKey.MONSTARS,
            PersistanceKey.TOTAL_MOSHLINGS
        };
    }

    //INIT ********

    public void Init(GameModel gameModel, Canvas popUpcanvas)
    {
        _gameModel = gameModel;
        _popUpcanvas = popUpcanvas;
        // bool.Parse accepts only "True" or "False" in any letter case, so any other stored text,
        // or null, throws here.
        _hasSavedAllDataOnce = bool.Parse(PersistanceSystem.GetValueFor(PersistanceKey.HAS_SAVED_ALL_ONCE));
    }

    //********* SAVE CODE
    public void AutoSaveUserData()
    {
        Debug.Log("[FirebaseSaveController] AutoSaveUserData");
        // While offline nothing is saved and no error is shown.
        if (OffLineController.isOnline)
        {
            //if never saved all data,force to save all now ! e.g. after a reinstall
            if (!_hasSavedAllDataOnce)
            {
                Debug.LogWarning("[FirebaseSaveController] SaveAll has never been used before, so saving ALL! ");
                //Setting This to true, so we do not have the notification popping up anymore after a SAVEALL !
                PersistanceSystem.PersistData(PersistanceKey.SEEN_NOTIFICATION_REGISTRATION, "true");
                _hasSavedAllDataOnce = true;
                SaveUserDataNow(true);
            }
            else if (IsTimeToSave())
            {
                Debug.LogWarning("[FirebaseSaveController] Time for AUTO CLOUD SAVE ! ");
                // Automatic saves send only the keys changed since the last completed save.
                SaveToCloud(false, OnError);
            }
            else
            {
                Debug.Log("[FirebaseSaveController] It's not time yet");
            }
        }
    }

    /// <summary>
    /// Due once server time reaches the stored date; with no date stored, GetNextSaveDate returns
    /// DateTime's default (year 1), so the first check is always due.
    /// </summary>
    private bool IsTimeToSave()
    {
        DateTime nextSaveDate = GetNextSaveDate();
        DateTime now = DateTimeController.ServerTime;

        //already passed
        return now >= nextSaveDate;
    }

    private DateTime GetNextSaveDate()
    {
        string cloudAutoSaveDateString = PersistanceSystem.GetValueFor(PersistanceKey.CLOUD_AUTO_SAVE_DATE);
        DateTime cloudAutoSaveDate = new DateTime();

        if (!string.IsNullOrEmpty(cloudAutoSaveDateString))
        {
            // The string was written by ResetAutoSaveTimer with DateTime.ToString(), so this parse
            // relies on the same culture format on both sides.
            cloudAutoSaveDate = DateTime.Parse(cloudAutoSaveDateString);
        }

        return cloudAutoSaveDate;
    }

    public void SaveUserDataNow(bool saveAll = false)
    {
        Debug.LogWarning("[FirebaseSaveController] SaveUserDataNow");
        if (OffLineController.isOnline)
        {
            SaveToCloud(saveAll, OnError);
        }
    }

    private void SaveToCloud(bool saveAll, Action<string> onFail)
    {
        Debug.Log("[FirebaseSaveController] SaveToCloud ");
        FirebaseCredentials firebaseCredentials = FirebaseUtil.AuthController.credentials;

        // Without credentials the save is dropped without calling onFail.
        if (firebaseCredentials == null)
        {
            return;
        }

        if (string.IsNullOrEmpty(firebaseCredentials.moshlingCode))
        {
            Debug.LogWarning("[FirebaseSaveController] No Moshling code set ");
            onFail("No Moshling code set");
            return;
        }

        // Refreshes TOTAL_FLOORS and TOTAL_MOSHLINGS first, so the counts uploaded below are
        // current.
        UpdateAditionnalSavedDataForVisiting();

        //Get keys that changed
        List<string> changedKeys = new List<string>(PersistanceSystem.GetValueFor(PersistanceKey.CLOUD_KEYS_CHANGE_SINCE_LAST_SAVE).Split(','));

        // Each entry is a JSON member named by folder and the key's enum number, e.g. a changed
        // visiting key whose enum value is 12 becomes "/visiting/12":"<compressed value>".
        var dataToSave = new List<string>();
        for (int i = 0; i < PersistanceSystem.CloudKeys.Count; i++)
        {
            PersistanceKey key = PersistanceSystem.CloudKeys[i];
            int keyInt = (int)key;
            string value;
            string folder;

            // changedKeys holds enum names split from a comma-separated string; an empty stored
            // string splits into one empty entry that matches no key, so nothing is picked unless
            // saveAll is set.
            if ((saveAll || changedKeys.Contains(key.ToString())))
            {
                string keyToSave = keyInt.ToString();
                value = CloudDataCompression.GetCompressedValue(key);

                if (_dataUsedForVisiting.Contains(key))
                {
                    folder = "visiting";
                } else if (_dataUsedForPreview.Contains(key)) 
                {
                    folder = "preview";
                }

                else
                {
                    folder = "backup";
                }
                  
                dataToSave.Add(string.Format("\"/" + folder + "/{0}\":\"{1}\"", keyToSave, value));
            }
        }

        // The same node LoadAllDataFromCloud reads back and whose sub-folders
        // FirebaseVisitingDataController reads.
        string pathMoshlingKey = string.Format("{0}/{1}", "moshlingdata", firebaseCredentials.moshlingCode);

        //write
        WriteDataRequestREST writeDataRequest = new WriteDataRequestREST(this,  firebaseCredentials, HandleSaveComplete, onFail);
        // With no keys selected this still sends an empty object {}.
        string encryptedData = "{" + String.Join(",", dataToSave.ToArray()) + "}";
        writeDataRequest.SetData(pathMoshlingKey, encryptedData);
        writeDataRequest.PerformRequest();
    }


    private void UpdateAditionnalSavedDataForVisiting()
    {
        int totalFloors = _gameModel.TreehouseModel.GetTotalFloors();
        int totalMoshlings = _gameModel.MoshlingLibrary.GetMoshlingsObtainedAmount();

        PersistanceSystem.PersistData(PersistanceKey.TOTAL_FLOORS, totalFloors.ToString());
     
        PersistanceSystem.PersistData(PersistanceKey.TOTAL_MOSHLINGS, totalMoshlings.ToString());
    }

    /// <summary>
    /// Runs only after a successful write; the change list is cleared here and not before sending,
    /// so a failed save keeps the keys for the next attempt.
    /// </summary>
    private void HandleSaveComplete()
    {
        Debug.LogWarning("[FirebaseSaveController] Data Saved to cloud Completed !");
        //Reset list
        PersistanceSystem.PersistData(PersistanceKey.CLOUD_KEYS_CHANGE_SINCE_LAST_SAVE, "");
        ResetAutoSaveTimer();
    }

    private void ResetAutoSaveTimer()
    {
        DateTime now = DateTimeController.ServerTime;

        //reset automatic save date
        DateTime clientSaveDate = now.AddHours(1f);
        
        // E.g. a save completing at 14:20 server time makes the next automatic save due from
        // 15:20.
        PersistanceSystem.PersistData(PersistanceKey.CLOUD_AUTO_SAVE_DATE, clientSaveDate.ToString());
    }

    #region Load
    public void LoadAllDataFromCloud(Action onSuccess, Action<string> onFail)
    {
        Debug.LogWarning("[FirebaseSaveController] LoadAllDataFromCloud ");
        _onLoadDataSuccess = onSuccess;
        _onLoadDataFail = onFail;

        // Credentials and moshlingCode are used directly here, so sign-in must have completed
        // before a load.
        string pathMoshlingKey = string.Format("{0}/{1}", "moshlingdata", FirebaseUtil.AuthController.credentials.moshlingCode);

        // Transport failures go straight to the caller's onFail; OnReadSaveBackupResult handles
        // only a received body.
        ReadDataRequestREST readRequest = new ReadDataRequestREST(this,  FirebaseUtil.AuthController.credentials, OnReadSaveBackupResult, onFail);
        readRequest.SetPath(pathMoshlingKey);
        readRequest.PerformRequest();
    }
    private void OnReadSaveBackupResult(string data)
    {
        Debug.Log("[FirebaseSaveController] OnReadSaveBackupResult");

        if (!string.IsNullOrEmpty(data) && data != "null")
        {
            JSONNode parsedJson = JSON.Parse(data);
            Dictionary<PersistanceKey, string> deserializeCloudData = new Dictionary<PersistanceKey, string>();
            // Order matters: a key found in more than one folder keeps the value from the first
            // folder read, preview before visiting before backup.
            DeserializeLoadedCloudDataSubFolders(parsedJson, deserializeCloudData, "preview");
            DeserializeLoadedCloudDataSubFolders(parsedJson, deserializeCloudData, "visiting");
            DeserializeLoadedCloudDataSubFolders(parsedJson, deserializeCloudData, "backup");
            PersistanceSystem.ImportCloudData(deserializeCloudData);

     
            _onLoadDataSuccess();
        }
        else
        {
            // An empty node or the literal "null" means no save exists; the fail callback gets a
            // localization key, not display text.
            _onLoadDataFail("ui_save_error_no_save_data");
        }
    }

    private void DeserializeLoadedCloudDataSubFolders(JSONNode json, Dictionary<PersistanceKey, string> deserializeCloudData, string subFolder)
    {
        // Each sub-folder is turned back into JSON text and decoded by
        // FirebaseUtil.DeserializeLoadedCloudData; keys already in the shared map are skipped, not
        // overwritten.
        var deserializedData = FirebaseUtil.DeserializeLoadedCloudData(json[subFolder].ToString());
        foreach (KeyValuePair<PersistanceKey, string> keyValuePair in deserializedData)
        {
            if (!deserializeCloudData.ContainsKey(keyValuePair.Key))
            {
                deserializeCloudData.Add(keyValuePair.Key, keyValuePair.Value);
            }
        }
    }

    #endregion
    private void OnError(string errorMessageKey)
    {
        // "off_line" errors are dropped without a pop-up.
        if (errorMessageKey == "off_line") return;

        if (errorMessageKey == "UNAUTHORIZED")
        {
            // Only the unauthorized case is localized here; other keys reach the pop-up as passed.
            errorMessageKey = LocalizationManager.GetText("ui_save_error_auth");
        }
        // The pop-up is parented under the canvas from Init and closes with an empty action.
        Instantiate(
             Singleton<AssetBundleLibrary>.Instance.LoadErrorPopUpPrefab(),
             _popUpcanvas.transform)
         .Setup("ui_save_generic_error_title", errorMessageKey,
         () => { });
    }
}

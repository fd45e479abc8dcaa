using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System;
using System.Runtime.Serialization.Formatters.Binary;
using SimpleJSON;
using Tutorials;

[Serializable]
public class MoshiMailSavedData
{
    public string MoshiMailChekSum;
    public List<MoshiMailData> MoshiMailsDataList;
    public List<string> CachedVideos;
}

public class MoshiMailModel
{
    private const string MOSHIMAIL_FOLDER = "/MoshiMails/";

    public const int MAX_MAIL = 6;
    public string CachedFolderPath;

    public List<MoshiMailData> MailList { get; private set;}
    public int TotalMails { get { return MailList.Count; } }
    public bool ClearCache;

    private MoshiMailSavedData _moshiMailSavedData;
    private RemoteConfigDownloader _remoteConfigDownloader;

    private string _savedMailDataPath;

    public bool IsNewConfigFile { get; private set; }
    
    private bool _isRetryingSetup;
    private Action _onRetryMoshiMailModelInitDone;

    public bool HasUnreadMails { get; private set; }

    public int UnreadMailCount { get; private set; }
    public List<string> CachedVideoList { get; private set; }

    

    public MoshiMailModel()
    {
        _isRetryingSetup = false;

        LoadMoshiMailSavedData();
        GetRemoteMailConfig();
    }

    public void RetryMoshiMailModelInit(Action onRetryMoshiMailModelInitDone)
    {
        _isRetryingSetup = true;
        _onRetryMoshiMailModelInitDone = onRetryMoshiMailModelInitDone;
        GetRemoteMailConfig();
    }

    private void GetRemoteMailConfig()
    {
        GameObject go = new GameObject("RemoteDownloader");
        _remoteConfigDownloader = go.AddComponent<RemoteConfigDownloader>();
        _remoteConfigDownloader.Download(UrlValues.MOSHIMAILS, "moshimail", OnJsonMailDownloadedComplete, OnJsonMailDownloadedError);
    }

    private void OnJsonMailDownloadedComplete()
    {
        Debug.Log("[MoshiMailModel] OnJsonMailDownloadedComplete ");
        string jsonMailDataString = _remoteConfigDownloader.configText;

        UnityEngine.Object.Destroy(_remoteConfigDownloader.gameObject);

        IsNewConfigFile = CheckNewMailConfigFile(jsonMailDataString);

        if (IsNewConfigFile) {
            Debug.Log("[MoshiMailModel] New Mail Config detected!");
            ParseJsonConfigFile(jsonMailDataString);

            SaveMoshiMailSavedData();
            Debug.Log("[MoshiMailModel] clearCache :"+ClearCache.ToString());
            Debug.Log("[MoshiMailModel] totalMails : "+TotalMails);

        } else {
            Debug.Log("[MoshiMailModel] Old Mail Config detected!");
        }

        OffLineController.SetMoshiMailModelInitState(this, true);

        if (_isRetryingSetup) {
            _onRetryMoshiMailModelInitDone();
        }
    }

    private void OnJsonMailDownloadedError(string error)
    {
        Debug.LogError("[MoshiMailModel] OnJsonMailDownloadedError  "+error);
        UnityEngine.Object.Destroy(_remoteConfigDownloader.gameObject);

        IsNewConfigFile = false;
        OffLineController.SetMoshiMailModelInitState(this, false);

        if (_isRetryingSetup) {
            _onRetryMoshiMailModelInitDone();
        }
    }

    private void LoadMoshiMailSavedData()
    {
        InitMoshiMailFolder();
        ReadMoshiMailSavedData();

        CachedVideoList = _moshiMailSavedData.CachedVideos;
        MailList = _moshiMailSavedData.MoshiMailsDataList;
    }

    
    private void InitMoshiMailFolder()
    {
        CachedFolderPath = Application.persistentDataPath + MOSHIMAIL_FOLDER;

        if (!Directory.Exists(CachedFolderPath)) {
            Directory.CreateDirectory(CachedFolderPath);
        }
        _savedMailDataPath = CachedFolderPath + "moshiMailSavedData.bin";
    }

    private void ReadMoshiMailSavedData()
    {
        if (File.Exists(_savedMailDataPath)) {
            BinaryFormatter bf = new BinaryFormatter();
            FileStream file = File.Open(_savedMailDataPath, FileMode.Open);
            _moshiMailSavedData = (MoshiMailSavedData)bf.Deserialize(file);
            file.Close();
        } else {
            CreateEmptyMoshiMailSavedData();
        }
    }

    private void CreateEmptyMoshiMailSavedData()
    {
        _moshiMailSavedData = new MoshiMailSavedData();
        _moshiMailSavedData.MoshiMailChekSum = "";
        _moshiMailSavedData.MoshiMailsDataList = new List<MoshiMailData>();
        _moshiMailSavedData.CachedVideos = new List<string>();
    }

    private bool CheckNewMailConfigFile(string jsonMailFeed)
    {
        string currentMailConfigMD5 = MCCrypto.CreateMD5(jsonMailFeed);

        if (currentMailConfigMD5 != _moshiMailSavedData.MoshiMailChekSum) {

            _moshiMailSavedData.MoshiMailChekSum = currentMailConfigMD5;
            return true;
        }
        ClearCache = false;
        return false;
    }

    private void ParseJsonConfigFile(string jsonConfigMail)
    {
        MailList = new List<MoshiMailData>();
        List<MoshiMailData> oldMailList = _moshiMailSavedData.MoshiMailsDataList;

        JSONNode node = JSON.Parse(jsonConfigMail);
        ClearCache = node["clear-cache"].AsBool;
        JSONArray configMails = node["mails"].AsArray;

        int maxMailReads = Mathf.Min(configMails.Count, MAX_MAIL);

        for (int i = 0; i < maxMailReads; i++) {

            MoshiMailData currentMailDataConfig = new MoshiMailData();
            currentMailDataConfig.filters = new List<MoshiMailFilter>();
            currentMailDataConfig.hasVideo = false;
            currentMailDataConfig.hasWebLink = false;
            currentMailDataConfig.hasDeepLink = false;
            currentMailDataConfig.isLoadArea = false;
            currentMailDataConfig.isShowPopUp = false;


            currentMailDataConfig.headerTitle = (string)configMails[i]["header-title"];
            currentMailDataConfig.mainImageName = (string)configMails[i]["main-image"];
            currentMailDataConfig.iconImageName = (string)configMails[i]["icon-image"];
            currentMailDataConfig.videoName = (string)configMails[i]["video-name"];
            currentMailDataConfig.webLink = (string)configMails[i]["web-link"];
            currentMailDataConfig.deepLink = (string)configMails[i]["deep-link"];
            currentMailDataConfig.showButton = (bool)configMails[i]["show-button"].AsBool;
            currentMailDataConfig.customButtonLabel = (string)configMails[i]["button-label"];

            if (currentMailDataConfig.videoName != null) {
                currentMailDataConfig.hasVideo = true;
            } if (currentMailDataConfig.webLink != null) {
                currentMailDataConfig.hasWebLink = true;
            } if (currentMailDataConfig.deepLink != null) {
                ParseJsonDeepLink(currentMailDataConfig);
            } if (configMails[i]["filters"] != null) {
                ParseJsonFilters(configMails[i]["filters"], currentMailDataConfig);
            }

            currentMailDataConfig.mailCheckSum = GenerateMailCheckSum(currentMailDataConfig);

            if (ClearCache) {
                currentMailDataConfig.isRead = false;
            } else {
                int mailIndex = IsSameMailPresenInOldList(currentMailDataConfig, oldMailList);
                if (mailIndex == -1) {
                    currentMailDataConfig.isRead = false;
                } else {
                    currentMailDataConfig.isRead = oldMailList[mailIndex].isRead;
                }
            }
            MailList.Add(currentMailDataConfig);
        }
    }

    private void ParseJsonDeepLink(MoshiMailData moshiMailData)
    {
        moshiMailData.hasDeepLink = true;
        int indexOfSeparator = moshiMailData.deepLink.IndexOf("_");

        if (moshiMailData.deepLink.Substring(0, indexOfSeparator) == "LoadArea") {
            moshiMailData.isLoadArea = true;
        } else if (moshiMailData.deepLink.Substring(0, indexOfSeparator) == "ShowPopUp") {
            moshiMailData.isShowPopUp = true;
        }

        moshiMailData.deepLinkTarget = moshiMailData.deepLink.Substring(indexOfSeparator+1);

    }

    private void ParseJsonFilters(JSONNode jsonFilters, MoshiMailData moshiMailData)
    {
        foreach (string key in jsonFilters.Keys) {
            MoshiMailFilter moshiMailFilter = new MoshiMailFilter();
            moshiMailFilter.name = key;
            JSONArray jsonArrayContent = jsonFilters[key].AsArray;

            moshiMailFilter.content = new string[jsonArrayContent.Count];
            for (int i = 0; i < jsonArrayContent.Count; i++) {
                moshiMailFilter.content[i] = (string)jsonArrayContent[i];
            }
            moshiMailData.filters.Add(moshiMailFilter);
        }
    }

    private string GenerateMailCheckSum(MoshiMailData moshiMailData)
    {
        return MCCrypto.CreateMD5(moshiMailData.headerTitle+moshiMailData.mainImageName+moshiMailData.iconImageName
            +moshiMailData.videoName+moshiMailData.webLink+moshiMailData.deepLink+moshiMailData.showButton.ToString());
    }

    private int IsSameMailPresenInOldList(MoshiMailData moshiMailData, List<MoshiMailData> oldMailList)
    {
        for (int i = 0; i < oldMailList.Count; i++) {
            if (oldMailList[i].mailCheckSum == moshiMailData.mailCheckSum) {
                return i;
            }
        }
        return -1;
    }

    public void UpdateVideoCachedList()
    {
        for (int i = 0; i < TotalMails; i++) {
            if (MailList[i].videoName != null) {
                AddVideoToCachedList(MailList[i].videoName);
            }
        }
    }

    private void AddVideoToCachedList(string name)
    {
        if (!CachedVideoList.Contains(name)) {
            CachedVideoList.Add(name);
        }
    }

    public void SaveMoshiMailSavedData()
    {
        _moshiMailSavedData.MoshiMailsDataList = MailList;
        _moshiMailSavedData.CachedVideos = CachedVideoList;
        BinaryFormatter bf = new BinaryFormatter();
        FileStream file = File.Create(_savedMailDataPath);
        bf.Serialize(file, _moshiMailSavedData);
        file.Close();
    }

    public void UpdateHasUnreadMails()
    {
        HasUnreadMails = false;
        UnreadMailCount = 0;
        for (int i = 0; i < TotalMails; i++) {
            if (PassFiltersCheck(MailList[i].filters) && !MailList[i].isRead) {
                HasUnreadMails = true;
                UnreadMailCount++;
            }
        }
    }

    private bool PassFiltersCheck(List<MoshiMailFilter> filters)
    {
        if (filters.Count == 0) {
            return true;
        }

        for (int i = 0; i < filters.Count; i++) {
            if (filters[i].name == "tutorials") {
                if (!PassTutorialSeenFilter(filters[i].content)) {
                    return false;
                }
            }
        }
        return true;
    }

    private bool PassTutorialSeenFilter(string[] content)
    {
        for (int i = 0; i < content.Length; i++) {
            if (!TutorialController.HasCompletedTutorial(content[i])) {
                return false;
            }
        }
        return true;
    }
}

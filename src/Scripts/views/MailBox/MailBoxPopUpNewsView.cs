/*
 * Drives the news tab of the mailbox popup. Setup brings a disk cache of mail images in line with
 * the mail model in a fixed order: it clears the cache when a new config asks for it, recreates
 * the folder, deletes files no mail refers to, and downloads the ones that are missing. Downloads
 * run as parallel coroutines. A counter moves the loading bar and shows the mail list once every
 * download has finished, while the first failure stops the rest and raises an offline event.
 * Showing a mail marks it read and lowers the local unread count. Hiding or closing the tab saves
 * the read state through the model.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using Tutorials;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.Networking;

public class MailBoxPopUpNewsView : MonoBehaviour
{
    /// <summary>
    /// Receives the index the button was set up with, which ShowMail uses to index both MailList
    /// and _mailButtonList.
    /// </summary>
    public delegate void MailPopUpButtonCallback(int buttonId);

    private const string MAIL_ASSETS_FOLDER = "MoshiMailAssets/";
    public bool IsHidden { private set; get; }

    [SerializeField] private MailBoxPopUpTabView _newsTab;
    [SerializeField] private GameObject _newsPanel;
    [SerializeField] private MailMainArticleView _mailMainArticleView;
    [SerializeField] private GameObject _iconContainer;

    [SerializeField] private List<MailButtonView> _mailButtonList;
    [SerializeField] private GameObject _downloadView;
    [SerializeField] private Image _loadingBar;

    private Action _onTabPressed;
    private Action<bool> _onClosePressed;
    /// <summary>
    /// Seeded from the model's unread count in Setup and decremented the first time each unread
    /// mail is shown.
    /// </summary>
    private int _notificationAmount = 0;

    private MoshiMailModel _moshiMailModel;
    private string _moshiMailAssetsDir;

    /// <summary>
    /// Set from the number of missing files, and compared with _nbAssetsDownloaded to know when
    /// every download has finished.
    /// </summary>
    private int _totalAssetsToDownload = 0;
    private int _nbAssetsDownloaded = 0;
    /// <summary>
    /// Makes sure only the first download failure triggers the offline handling.
    /// </summary>
    private bool _hasDowloadsErrors = false;


    public void Setup(GameModel gameModel, Action onTabPressed, Action<bool> onClosePressed)
    {
        Debug.LogWarning("[MailBoxPopUpNewsView] Setup ");

        _onTabPressed = onTabPressed;
        _onClosePressed = onClosePressed;
        IsHidden = true;

        _moshiMailModel = gameModel.MoshiMailModel;
        _moshiMailAssetsDir = gameModel.MoshiMailModel.CachedFolderPath + MAIL_ASSETS_FOLDER;
        _hasDowloadsErrors = false;

        _newsTab.Init(HandleTabClicked);

        // Runs before InitMailAssetFolder because clearing deletes the whole folder, which is then
        // recreated empty.
        CheckCacheClear();

        InitMailAssetFolder();

        // Runs before CheckForMissingAssets so that only files still named by a mail are kept, and
        // only those missing are fetched.
        DeleteOldMailImages();

        CheckForMissingAssets();

        Singleton<EventManager>.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.MailBoxOpened));

        _notificationAmount = _moshiMailModel.UnreadMailCount;
        UpdateNotificationAmount();
    }

    /// <summary>
    /// A file is matched by its full path string. This relies on GetFiles returning the folder
    /// string as passed, followed by the file name.
    /// </summary>
    private void DeleteOldMailImages()
    {
        if (Directory.Exists(_moshiMailAssetsDir))
        {
            string[] fileList = Directory.GetFiles(_moshiMailAssetsDir);
            for (int i = 0; i < fileList.Length; ++i)
            {
                if (!IsFileInMailList(fileList[i]))
                {
                    Debug.LogWarning("[MailBoxPopUpNewsView] DeleteOldMailImages " + fileList[i]);
                    File.Delete(fileList[i]);
                }
            }
        }
    }

    /// <summary>
    /// Returns true if the path equals the folder plus the main or icon image name of any mail in
    /// MailList.
    /// </summary>
    private bool IsFileInMailList(string file)
    {
        for(int i = 0; i < _moshiMailModel.MailList.Count; i++)
        {
            if (file == _moshiMailAssetsDir + _moshiMailModel.MailList[i].mainImageName || 
                file == _moshiMailAssetsDir + _moshiMailModel.MailList[i].iconImageName)
            {
                return true;
            }
        }
        return false;
    }

    public int GetNotificationAmount()
    {
        return _notificationAmount;
    }

    /// <summary>
    /// Marks the tab active itself, then opens the panel through the same path as a tab click.
    /// </summary>
    public void ForceShow()
    {
        _newsTab.SetActive();
        HandleTabClicked();
    }

    private void HandleTabClicked()
    {
        // The callback runs first so the parent hides every visible panel before this one is
        // shown.
        _onTabPressed();
        _newsPanel.SetActive(true);
        IsHidden = false;
    }

    private void UpdateNotificationAmount()
    {
        _newsTab.SetNotification(_notificationAmount);
    }

    public void Hide()
    {
        IsHidden = true;
        // Hiding saves the read flags, so switching tabs keeps what was read.
        SaveReadMail();
        _newsPanel.SetActive(false);
        _newsTab.SetInactive();
    }

    /// <summary>
    /// Acts only on a new config file. ClearCache is reset after clearing, so the cache is not
    /// cleared again while the model keeps this state.
    /// </summary>
    private void CheckCacheClear()
    {
        if (_moshiMailModel.IsNewConfigFile)
        {
            if (_moshiMailModel.ClearCache)
            {
                Debug.Log("Mail Cache cleared!");
                ClearMailCache();
                _moshiMailModel.ClearCache = false;
            }

            _moshiMailModel.UpdateVideoCachedList();
        }
    }    

    /// <summary>
    /// Deletes the image folder with everything in it, then each listed cached video found under
    /// persistentDataPath.
    /// </summary>
    private void ClearMailCache()
    {
        if (Directory.Exists(_moshiMailAssetsDir))
        {
            Directory.Delete(_moshiMailAssetsDir, true);
        }

        for (int i = 0; i < _moshiMailModel.CachedVideoList.Count; i++)
        {
            if (File.Exists(Application.persistentDataPath + "/" + _moshiMailModel.CachedVideoList[i]))
            {
                File.Delete(Application.persistentDataPath + "/" + _moshiMailModel.CachedVideoList[i]);
            }
        }
    }

    private void InitMailAssetFolder()
    {
        if (!Directory.Exists(_moshiMailAssetsDir))
        {
            Directory.CreateDirectory(_moshiMailAssetsDir);
        }
    }

    /// <summary>
    /// Checks the main and icon images of the first TotalMails mails. For example, with three mails
    /// and two files missing, two downloads start; with none missing, the mail list shows at once.
    /// </summary>
    private void CheckForMissingAssets()
    {
        List<string> assetsToDownload = new List<string>();

        for (int i = 0; i < _moshiMailModel.TotalMails; i++)
        {
            if (!File.Exists(_moshiMailAssetsDir + _moshiMailModel.MailList[i].mainImageName))
            {
                assetsToDownload.Add(_moshiMailModel.MailList[i].mainImageName);
            }

            if (!File.Exists(_moshiMailAssetsDir + _moshiMailModel.MailList[i].iconImageName))
            {
                assetsToDownload.Add(_moshiMailModel.MailList[i].iconImageName);
            }
        }

        _totalAssetsToDownload = assetsToDownload.Count;
        if (_totalAssetsToDownload == 0)
        {
            ShowPopUpView();
        }
        else
        {
            DownloadAssets(assetsToDownload);
        }
    }

    /// <summary>
    /// Starts one coroutine per file, all at the same time, after resetting the finished count.
    /// </summary>
    private void DownloadAssets(List<string> assetsToDownload)
    {
        ShowDownloadView();

        _nbAssetsDownloaded = 0;
        for (int i = 0; i < assetsToDownload.Count; i++)
        {
            StartCoroutine(DownloadImage(assetsToDownload[i]));
        }
    }

    private void ShowDownloadView()
    {
        _loadingBar.fillAmount = 0;
        _mailMainArticleView.gameObject.SetActive(false);
        _iconContainer.gameObject.SetActive(false);
        _downloadView.SetActive(true);
    }

    /// <summary>
    /// On success it writes the response bytes to the asset folder with FileMode.Create, which
    /// overwrites any existing file. Progress counts only successful downloads.
    /// </summary>
    IEnumerator DownloadImage(string filename)
    {
        UnityWebRequest request = UnityWebRequest.Get(UrlValues.MOSHIMAILS  + filename);
        request.disposeDownloadHandlerOnDispose = true;

        yield return request.SendWebRequest();

        if (request.isNetworkError || request.isHttpError)
        {
            Debug.LogErrorFormat("Error downloading file {0}, error is {1}", filename, request.error);
            DownloadErrors();
        }
        else
        {
            FileStream fs = new FileStream(_moshiMailAssetsDir + filename, FileMode.Create);
            fs.Write(request.downloadHandler.data, 0, request.downloadHandler.data.Length);
            fs.Close();
            request.Dispose();
            UpdateDowloadProgress();
        }
    }

    private void DownloadErrors()
    {
        if(!_hasDowloadsErrors)
        {
            _hasDowloadsErrors = true;
            // Stops the downloads still running. The offline event's callback closes the mailbox,
            // and the panel is deactivated.
            StopAllCoroutines();

            Singleton<EventManager>.Instance.TriggerEvent(new OffLineEvent("offline_missing_assets", () =>
            {
                OnClosePressed();
            }));
            gameObject.SetActive(false);
        }
    }

    private void UpdateDowloadProgress()
    {
        _nbAssetsDownloaded++;
        // The float casts avoid integer division. With four files, the bar fills to 0.25 after the
        // first and 1 after the last, which then shows the mail list.
        _loadingBar.fillAmount = (float)_nbAssetsDownloaded/ (float)_totalAssetsToDownload;

        if (_nbAssetsDownloaded >= _totalAssetsToDownload)
        {
            ShowPopUpView();
        }
    }

    private void ShowPopUpView()
    {
        _downloadView.SetActive(false);
        _iconContainer.gameObject.SetActive(true);

        InitAllButtons();
        ShowMail(0);
    }

    /// <summary>
    /// There are six fixed button slots, so mails past index 5 get no button. Slots with no mail,
    /// or whose mail fails its filters, are hidden.
    /// </summary>
    private void InitAllButtons()
    {
        for (int i = 0; i < 6; i++)
        {
            if (i < _moshiMailModel.TotalMails)
            {
                if (PassFiltersCheck(_moshiMailModel.MailList[i].filters))
                {
                    _mailButtonList[i].Setup(_moshiMailModel.MailList[i], _moshiMailAssetsDir, ShowMail, i);
                    _mailButtonList[i].gameObject.SetActive(true);
                }
                else
                {
                    _mailButtonList[i].gameObject.SetActive(false);
                }
            }
            else
            {
                _mailButtonList[i].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// The count goes down only while the mail is still unread, because it is marked read right
    /// after. Showing the same mail again leaves the count unchanged.
    /// </summary>
    private void ShowMail(int mailId)
    {
        Debug.Log("[MoshiMailController]ShowMail mailId : " + mailId);

        DeselectAllButtons();
        _mailButtonList[mailId].Selected();
        if (!_moshiMailModel.MailList[mailId].isRead)
        {
            _notificationAmount--;
        }
        _moshiMailModel.MailList[mailId].isRead = true;
        _moshiMailModel.UpdateHasUnreadMails();

        // The seen event is sent only for mails that have a main image name.
        if(_moshiMailModel.MailList[mailId].mainImageName != null)
        {
            Singleton<EventManager>.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.MailNewsSeen, new Dictionary<string, object> {
                { "mainImageName", _moshiMailModel.MailList[mailId].mainImageName},
                { "isRead", _moshiMailModel.MailList[mailId].isRead}
            }));
        }

        _mailMainArticleView.Setup(_moshiMailModel.MailList[mailId], _moshiMailAssetsDir, OnClosePressed);
        _mailMainArticleView.gameObject.SetActive(true);
        UpdateNotificationAmount();
    }

    /// <summary>
    /// Deselects the buttons for the first TotalMails mails before one is selected again.
    /// </summary>
    private void DeselectAllButtons()
    {
        for (int i = 0; i < _moshiMailModel.TotalMails; i++)
        {
            _mailButtonList[i].Deselected();
        }
    }

    /// <summary>
    /// An empty filter list passes. Only filters named "tutorials" are checked; others are ignored.
    /// </summary>
    private bool PassFiltersCheck(List<MoshiMailFilter> filters)
    {
        if(filters.Count == 0)
        {
            return true;
        }

        for(int i = 0; i < filters.Count; i++)
        {
            if(filters[i].name == "tutorials")
            {
                if(!PassTutorialSeenFilter(filters[i].content))
                {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Passes only when every listed tutorial has been completed. An empty list passes.
    /// </summary>
    private bool PassTutorialSeenFilter(string[] content)
    {
        for( int i = 0; i< content.Length; i++)
        {
            if (!TutorialController.HasCompletedTutorial(content[i]))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Tells the parent whether the article navigated to another area, which decides whether its
    /// dismissal callback runs.
    /// </summary>
    private void OnClosePressed()
    {
        SaveReadMail();
        _onClosePressed(_mailMainArticleView.navigatedToNewArea);
    }

    private void SaveReadMail()
    {
        _moshiMailModel.SaveMoshiMailSavedData();
        _moshiMailModel.UpdateHasUnreadMails();
    }

    /// <summary>
    /// Removes the tab and button listeners so they do not stack if Setup runs again.
    /// </summary>
    public void Destroy()
    {
        _newsTab.Destroy();
        for (int i = 0; i < _moshiMailModel.TotalMails; i++)
        {
            _mailButtonList[i].RemoveListeners();
        }
        _mailMainArticleView.Dispose();
    }
}

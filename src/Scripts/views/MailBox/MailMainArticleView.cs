/*
 * Shows one mail's full article: the main image, the upper-cased header and one click action. The
 * click action is chosen in the order video, deep link, web link, otherwise none. Every setup
 * removes earlier listeners first, so reusing the view for another mail does not stack actions. A
 * playing video is stopped before the new mail loads. Deep links close the mailbox through the
 * callback and record whether an area was loaded; the news panel reads that flag when it closes.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class MailMainArticleView : MonoBehaviour
{
    public bool navigatedToNewArea { private set; get; }

    [SerializeField] private RawImageFromFile _rawImageFromFile;
    [SerializeField] private Text _titleHeaderText;
    [SerializeField] private GameObject _playIcon;
    [SerializeField] private AudioButton _clickableZone;
    [SerializeField] private MailVideoPlayer _mailVideoPlayer;

    private Action _onCloseCallBack;

    public void Setup(MoshiMailData moshiMailData, string moshiMailAssetsDir, Action onCloseCallBack)
    {
        _onCloseCallBack = onCloseCallBack;

        if (_mailVideoPlayer.IsVideoPlaying)
        {
            _mailVideoPlayer.StopVideo();
        }

        _rawImageFromFile.gameObject.SetActive(true);
        _rawImageFromFile.LoadImageFileFromDisk(moshiMailAssetsDir + moshiMailData.mainImageName);

        SetupHeaderTitle(moshiMailData.headerTitle);
        // The play icon shows only for mails with video, since only those get the video click
        // action.
        _playIcon.SetActive(moshiMailData.hasVideo);

        if (moshiMailData.hasVideo)
        {
            SetupVideo(moshiMailData.videoName);
        }
        else if (moshiMailData.hasDeepLink)
        {
            SetupDeepLink(moshiMailData);
        }
        else if (moshiMailData.hasWebLink)
        {
            SetupWebLink(moshiMailData.webLink);
        }
        else
        {
            DisableClickableArea();
        }
    }

    public void SetupHeaderTitle(string txt)
    {
        // A null title clears the header instead of throwing on ToUpper.
        if (txt == null)
        {
            _titleHeaderText.text = "";
        }
        else
        {
            _titleHeaderText.text = txt.ToUpper();
        }
    }

    private void SetupDeepLink(MoshiMailData moshiMailData)
    {
        _clickableZone.enabled = true;
        _clickableZone.onClick.RemoveAllListeners();
        // If the mail is neither a load-area nor a show-popup link, the zone stays enabled with no
        // listener.
        if (moshiMailData.isLoadArea)
        {
            _clickableZone.onClick.AddListener(() =>
            {
                LoadArea(moshiMailData.deepLinkTarget);
            });

        }
        else if (moshiMailData.isShowPopUp)
        {
            _clickableZone.onClick.AddListener(() =>
            {
                ShowPopUp(moshiMailData.deepLinkTarget);
            });

        }
    }

    private void LoadArea(string name)
    {
        // Set before the callback, so the close path sees true and skips the mailbox dismissal
        // callback before the area load is triggered.
        navigatedToNewArea = true;
        _onCloseCallBack();
        Singleton<EventManager>.Instance.TriggerEvent(new LoadPlayAreaEvent(name));
    }

    private void ShowPopUp(string name)
    {
        navigatedToNewArea = false;
        _onCloseCallBack();
        // Only "Scanorama" opens a popup, the code entry. Any other target just closes the
        // mailbox.
        if (name == "Scanorama")
        {
            Singleton<EventManager>.Instance.TriggerEvent(new ShowCodeEntryEvent());
        }
    }

    private void SetupWebLink(string url)
    {
        _clickableZone.enabled = true;
        _clickableZone.onClick.RemoveAllListeners();
        _clickableZone.onClick.AddListener(() =>
        {
            OpenUrl(url);
        });
    }

    /// <summary>
    /// Opens the URL only after the parental gate passes. The second callback, which does nothing,
    /// runs otherwise.
    /// </summary>
    private void OpenUrl(string url)
    {
        Singleton<EventManager>.Instance.TriggerEvent(new ParentalGateEvent(() =>
        {
            Application.OpenURL(url);
        },
        () =>
        {
            return;
        }));
    }

    private void SetupVideo(string videoName)
    {
        _clickableZone.enabled = true;
        _clickableZone.onClick.RemoveAllListeners();
        _clickableZone.onClick.AddListener(() =>
        {
            // Clicks while a video is playing are ignored, so the same video is not restarted.
            if (!_mailVideoPlayer.IsVideoPlaying)
            {
                Debug.Log("Play Mail Video !");
                _mailVideoPlayer.PlayMailVideo(videoName);
            }
        });
    }

    private void DisableClickableArea()
    {
        _clickableZone.onClick.RemoveAllListeners();
        _clickableZone.enabled = false;
    }

    public void Dispose()
    {
        DisableClickableArea();
        _mailVideoPlayer.StopVideo();
    }
}

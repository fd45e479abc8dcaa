/*
 * Plays full-screen videos, either from a URL as given or from a local copy in persistent data,
 * downloading that copy first when it is absent. PlayFullScreenVideo stores its options in fields
 * that later steps read, so one video is handled at a time. Download progress drives a
 * FullScreenVideoPlayer's loader. SetToggles decides whether the video then plays through that
 * Unity-side player or through Handheld's native player. When playback ends, the caller's callback
 * runs and the file is deleted unless it is to be kept.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

public class VideoManager : MonoBehaviour
{
    public delegate void VideoUrlCallback(string videoUrl);

    public delegate void VideoDowloadCallback(VideoDownloadStatus status, float progress = -1f);

    public enum VideoDownloadStatus
    {
        BEGIN,
        PROGRESS,
        END
    }

    [SerializeField]
    private AudioSource _audioSource;

    public AudioSource VideoAudioSource
    {
        get { return _audioSource; }
    }

    private bool _isUsingUnityPlayer = false;
    private FullScreenVideoPlayer _activeVideoPlayer;

    private UnityVideoPlayer.VideoCallback _videoEndCallback;

    private bool _dismissOnClick;
    private bool _keepVideoInCache;

    private string _videoName;
    private bool _streamFromUrl;


    public bool IsUsingUnityPlayer
    {
        get { return _isUsingUnityPlayer; }
    }

    private bool _isUsingRenderTexture = true;

    /// <summary>
    /// False whenever the Unity player is off, whatever the render-texture toggle says.
    /// </summary>
    public bool IsUsingRenderTexture
    {
        get
        {
            if (!_isUsingUnityPlayer)
                return false;
            else
                return _isUsingRenderTexture;
        }
    }

    public void Init()
    {
        DontDestroyOnLoad(this);
    }

    /// <summary>
    /// Both toggles come from VersionManager; until this runs, the native player is used.
    /// </summary>
    public void SetToggles()
    {
        _isUsingUnityPlayer = VersionManager.IsFeatureAvailable(VersionID.androidUnityVideoPlayer);

        _isUsingRenderTexture = VersionManager.IsFeatureAvailable(VersionID.androidRenderTexture);
    }

    public void PlayFullScreenVideo(string videoName, UnityVideoPlayer.VideoCallback videoEndCallback = null, bool dismissOnClick = true, bool keepVideoInCache = true, bool streamFromUrl = false)
    {
        Debug.Log("[VideoManager] PlayFullScreenVideo");

        _dismissOnClick = dismissOnClick;
        _videoEndCallback = videoEndCallback;
        _keepVideoInCache = keepVideoInCache;
        _videoName = videoName;
        _streamFromUrl = streamFromUrl;

        // Streaming skips the cache and passes videoName itself to StartVideo as the URL.
        if (streamFromUrl)
        {
            StartVideo(_videoName);
            return;
        }

        GetVideoUrl(videoName, StartVideo, OnFullScreenDownLoadCallBack);
    }

    /// <summary>
    /// A cached file calls back at once, inside this call, and no download callbacks fire;
    /// otherwise the download coroutine calls back later.
    /// </summary>
    public void GetVideoUrl(string videoName, VideoUrlCallback videoUrlCallback, VideoDowloadCallback videoDowloadCallback)
    {
        if (IsVideoInPersistentData(videoName))
        {
            videoUrlCallback(System.IO.Path.Combine(Application.persistentDataPath, videoName));
            return;
        }

        Debug.LogWarning("[VideoManager] DownloadVideo");
        StartCoroutine(DownloadVideo(videoName, videoUrlCallback, videoDowloadCallback));
    }

    private bool IsVideoInPersistentData(string videoName)
    {
        return System.IO.File.Exists(System.IO.Path.Combine(Application.persistentDataPath, videoName));
    }

    private IEnumerator DownloadVideo(string videoName, VideoUrlCallback videoUrlCallback, VideoDowloadCallback videoDowloadCallback)
    {
        Debug.LogWarning("[VideoManager] DownloadVideo");
        string videoURL = System.IO.Path.Combine(Application.persistentDataPath, videoName);
        // The request URL is UrlValues.VIDEOS with the video name appended; the file is saved
        // under persistent data with that same name.
        using (UnityWebRequest uwr = UnityWebRequest.Get(UrlValues.VIDEOS + videoName))
        {
            UnityWebRequestAsyncOperation request = uwr.SendWebRequest();

            videoDowloadCallback(VideoDownloadStatus.BEGIN);

            while (!request.isDone)
            {
                videoDowloadCallback(VideoDownloadStatus.PROGRESS, request.progress);
                yield return null;
            }

            // END is reported before success is known, so the loader is hidden even on failure.
            videoDowloadCallback(VideoDownloadStatus.END);

            if (uwr.isNetworkError || uwr.isHttpError)
            {
                Debug.LogError(uwr.error);
                // A null URL makes StartVideo dispose the player and run OnVideoEnd straight away.
                videoUrlCallback(null);
            }
            else
            {
                // The whole response is held in memory and written in one go; FileMode.Create
                // overwrites an existing file.
                System.IO.FileStream file = new System.IO.FileStream(videoURL, System.IO.FileMode.Create);
                file.Write(uwr.downloadHandler.data, 0, uwr.downloadHandler.data.Length);
                file.Close();
                if (videoUrlCallback != null) videoUrlCallback(videoURL);
            }
        }
    }

    private void OnFullScreenDownLoadCallBack(VideoDownloadStatus status, float progress = -1f)
    {
        if (status == VideoDownloadStatus.PROGRESS)
        {
            if (_activeVideoPlayer != null)
                _activeVideoPlayer.updateVideoLoaderProgress(progress);
        }
        else if (status == VideoDownloadStatus.BEGIN)
        {
            Debug.Log("[VideoManager] OnFullScreenDownLoadCallBack BEGIN");
            // The player is created at BEGIN so the loader can show progress during the download.
            CreateFullScreenVideoPlayer();
            if (_activeVideoPlayer != null)
                _activeVideoPlayer.InitVideoLoader();
        }
        else
        {
            Debug.Log("[VideoManager] OnFullScreenDownLoadCallBack END");
            if (_activeVideoPlayer != null)
            {
                _activeVideoPlayer.ShowVideoLoader(false);
                // With the native player, the Unity-side player only served as a loader and is
                // disposed here.
                if(!IsUsingUnityPlayer)
                    _activeVideoPlayer.Dispose();
            }
        }
    }

    private void StartVideo(string videoUrl)
    {        
        if (videoUrl != null)
        {
            if (!IsUsingUnityPlayer)
                StartCoroutine(PlayWithNativePlayer(videoUrl));
            else
                PlayWithUnityPlayer(videoUrl);
        }
        else
        {
            if(_activeVideoPlayer != null)
                _activeVideoPlayer.Dispose();
            OnVideoEnd();
        }
    }

    private void CreateFullScreenVideoPlayer()
    {   
        if (_activeVideoPlayer == null)
        {
            FullScreenVideoPlayer fsVideoPlayer = AssetBundleLibrary.Instance.LoadGameObject(AssetBundleType.SCENES, "shared_base", "fullscreenvideoplayer").GetComponent<FullScreenVideoPlayer>();
            _activeVideoPlayer = Instantiate(fsVideoPlayer);
            _activeVideoPlayer.VideoRectTransform.SetParent(gameObject.transform);
            _activeVideoPlayer.ShowBackground(true);
            
        }
    }

    private void PlayWithUnityPlayer(string videoUrl)
    {
        CreateFullScreenVideoPlayer();
        _activeVideoPlayer.InitAndPlay(videoUrl, _audioSource, FullScreenPrepareCompleted, OnVideoEnd, _streamFromUrl);
    }

    private IEnumerator PlayWithNativePlayer(string videoUrl)
    {
        // CancelOnInput lets a touch dismiss the movie; Hidden shows no controls.
        FullScreenMovieControlMode movieControl = _dismissOnClick ? FullScreenMovieControlMode.CancelOnInput : FullScreenMovieControlMode.Hidden;

        yield return new WaitForEndOfFrame();

        yield return Handheld.PlayFullScreenMovie(videoUrl, Color.black, movieControl, FullScreenMovieScalingMode.AspectFit);

        yield return new WaitForEndOfFrame();

        // OnVideoEnd runs after the native movie call returns and one more frame has ended.
        OnVideoEnd();
    }

    void FullScreenPrepareCompleted()
    {
            // Click-to-dismiss starts listening only once the player reports it is prepared.
            if (_dismissOnClick)
                StartCoroutine(WaitForFullScreenClick());
    }

    private IEnumerator WaitForFullScreenClick()
    {
        // Polls once per frame for a left click or tap going down.
        while(!Input.GetMouseButtonDown(0))
            yield return null;


        StopFullScreenVideo();
    }

    private void OnVideoEnd()
    {
        // Stops every coroutine on this component, including a pending click wait or a download.
        StopAllCoroutines();

        if (_videoEndCallback != null)
            _videoEndCallback();

        // The callback runs before deletion; with keepVideoInCache false, the next play downloads
        // again.
        if (!_keepVideoInCache)
        {
            DeleteVideoFromPersistentData(_videoName);
        }
    }

    public void StopFullScreenVideo()
    {
        // Does nothing with the native player.
        if (IsUsingUnityPlayer)
        {
            StopAllCoroutines();

            _activeVideoPlayer.Stop();
        }
    }

    public void ForceStopVideo()
    {
        BackButtonManager.Instance.RemoveReceiver(StopFullScreenVideo);
        if (_activeVideoPlayer != null)
        {
            Debug.Log("forcing");
            StopAllCoroutines();
            // Destroys the player's GameObject without calling OnVideoEnd, so the end callback
            // does not run and the file is not deleted.
            Destroy(_activeVideoPlayer.gameObject);
        } 
    }

    public void DeleteVideoFromPersistentData(string videoName)
    {
        string path = System.IO.Path.Combine(Application.persistentDataPath, videoName);
        if (System.IO.File.Exists(path))
        {
            System.IO.File.Delete(path);
        }
    }
}

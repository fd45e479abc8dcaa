/*
 * Plays a mail's video either through a full-screen video event or through a windowed player
 * created from a prefab, and tracks an IsVideoPlaying flag. The flag is set when playback starts,
 * and cleared by OnVideoEnd or, in windowed mode, by StopVideo. The windowed path asks
 * VideoManager for the URL, passes download status to the player's loader, and starts playback in
 * StartWindowVideo.
 */
using UnityEngine;

public class MailVideoPlayer : MonoBehaviour
{
    [SerializeField] private WindowedVideoPlayer _windowedVideoPlayerPrefab;

    private WindowedVideoPlayer _windowedVideoPlayer;

    private VideoManager _videoManager;

    private bool _playFullScreen;

    private bool _isVideoPlaying;
    public bool IsVideoPlaying
    {
        get { return _isVideoPlaying; }
    }
    
    public void PlayMailVideo(string videoName)
    {

        if (_videoManager == null)
        {
            // Found once by game object name and cached for later calls.
            _videoManager = GameObject.Find("VideoManager").GetComponent<VideoManager>();
        }

        _playFullScreen = !_videoManager.IsUsingRenderTexture;
        _isVideoPlaying = true;
        
        _playFullScreen = true;
        
        if (!_playFullScreen)
        {
            // Any previous windowed player is stopped before a new one is created from the prefab,
            // under the prefab's own parent.
            if (_windowedVideoPlayer != null)
            {
                _windowedVideoPlayer.Stop();
            }

            _windowedVideoPlayer = Instantiate(_windowedVideoPlayerPrefab, _windowedVideoPlayerPrefab.gameObject.transform.parent.transform);

            _windowedVideoPlayer.gameObject.SetActive(true);

            _windowedVideoPlayer.SetWindowVideoAlpha(0f);

            _videoManager.GetVideoUrl(videoName, StartWindowVideo, OnWindowVideoDownLoadCallBack);

        }
        else
        {
            // Plays the URL formed from UrlValues.VIDEOS and the video name; OnVideoEnd clears the
            // flag when playback ends.
            Singleton<EventManager>.Instance.TriggerEvent(new PlayFullScreenVideoEvent(UrlValues.VIDEOS + videoName,
                OnVideoEnd, true, false, true));
        }

    }

    void StartWindowVideo(string videoUrl)
    {
        // A null URL starts nothing, and the playing flag stays set.
        if (videoUrl != null)
        {
            _windowedVideoPlayer.InitAndPlay(videoUrl, _videoManager.VideoAudioSource, null, OnVideoEnd, false);
        }
    }

    void OnWindowVideoDownLoadCallBack(VideoManager.VideoDownloadStatus status, float progress = -1)
    {
        // BEGIN initializes the loader, PROGRESS updates it with the reported value, and any other
        // status hides it.
        if(status == VideoManager.VideoDownloadStatus.PROGRESS)
        {
            _windowedVideoPlayer.updateVideoLoaderProgress(progress);
        }
        else if (status == VideoManager.VideoDownloadStatus.BEGIN)
        {
            _windowedVideoPlayer.InitVideoLoader();
        }
        else
        {
            _windowedVideoPlayer.ShowVideoLoader(false);
        }
    }

    void OnVideoEnd() {
        _isVideoPlaying = false;
    }

    public void StopVideo()
    {
        if (_isVideoPlaying)
        {
            // Only the windowed player is stopped here; in full-screen mode the flag is cleared
            // only by OnVideoEnd.
            if (!_playFullScreen)
            {
                _windowedVideoPlayer.Stop();
                _isVideoPlaying = false;
            }
        }
    }
}

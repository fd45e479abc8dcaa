/*
 * Drives one play of a video. InitAndPlay sets up the player, subscribes three handlers and calls
 * Prepare, and OnPrepareCompleted then starts playback and raises VideoAudioHandlerEvent(true).
 * The end of the clip, an error or Stop all lead to EndVideo, which removes the handlers, raises
 * VideoAudioHandlerEvent(false) if playback had begun and then runs the end callback.
 * _videoStarted keeps the true and false events paired, so a video that fails before it is
 * prepared sends neither.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

/// <summary>
/// Plays a video file or url through Unity's VideoPlayer: the picture on a RawImage, the sound through the
/// AudioSource it is given (VideoManager's, on the mixer's video group), with a loader shown while the video
/// downloads or, when streamed, prepares. The end callback runs once, when the video ends, fails or is stopped.
/// </summary>
public class UnityVideoPlayer : MonoBehaviour
{
    public delegate void VideoCallback();

    [SerializeField]
    protected VideoPlayer _videoPlayer;

    [SerializeField]
    protected RawImage _videoImage;

    [SerializeField]
    protected GameObject _videoLoader;

    [SerializeField]
    protected Image _videoLoaderProgressBar;

    private VideoCallback _prepareCompletedCallback;
    private VideoCallback _videoEndCallback;
    /// <summary>
    /// True only between OnPrepareCompleted and EndVideo; it decides whether EndVideo owes the
    /// false audio event.
    /// </summary>
    private bool _videoStarted;

    public virtual void InitAndPlay(string videoUrl, AudioSource audioSource, VideoCallback prepareCompletedCallback, VideoCallback videoEndCallback, bool streamFromUrl)
    {
        _prepareCompletedCallback = prepareCompletedCallback;
        _videoEndCallback = videoEndCallback;
        _videoStarted = false;

        _videoPlayer.playOnAwake = false;
        _videoPlayer.isLooping = false;
        _videoPlayer.source = VideoSource.Url;
        _videoPlayer.url = videoUrl;
        _videoPlayer.audioOutputMode = VideoAudioOutputMode.AudioSource;
        _videoPlayer.EnableAudioTrack(0, true);
        _videoPlayer.SetTargetAudioSource(0, audioSource);

        // These subscriptions last until EndVideo removes them, so events from a finished play no
        // longer reach this object.
        _videoPlayer.prepareCompleted += OnPrepareCompleted;
        _videoPlayer.loopPointReached += OnLoopPointReached;
        _videoPlayer.errorReceived += OnErrorReceived;

        // A local file prepares without the loader; only a streamed url shows it, with its bar
        // starting empty.
        if (streamFromUrl)
            InitVideoLoader();

        _videoPlayer.Prepare();
    }

    private void OnPrepareCompleted(VideoPlayer source)
    {
        ShowVideoLoader(false);

        // The RawImage is optional; without it the texture is not shown on any image here.
        if (_videoImage != null)
            _videoImage.texture = source.texture;

        source.Play();
        _videoStarted = true;
        Singleton<EventManager>.Instance.TriggerEvent(new VideoAudioHandlerEvent(true));

        if (_prepareCompletedCallback != null)
            _prepareCompletedCallback();
    }

    private void OnLoopPointReached(VideoPlayer source)
    {
        EndVideo();
    }

    private void OnErrorReceived(VideoPlayer source, string message)
    {
        Debug.LogError("[UnityVideoPlayer] " + source.url + " : " + message);
        EndVideo();
    }

    public void Stop()
    {
        _videoPlayer.Stop();
        EndVideo();
    }

    private void EndVideo()
    {
        _videoPlayer.prepareCompleted -= OnPrepareCompleted;
        _videoPlayer.loopPointReached -= OnLoopPointReached;
        _videoPlayer.errorReceived -= OnErrorReceived;

        if (_videoStarted)
        {
            _videoStarted = false;
            Singleton<EventManager>.Instance.TriggerEvent(new VideoAudioHandlerEvent(false));
        }

        // The callback is cleared before it runs. A second EndVideo, such as Stop after an error,
        // then finds null and calls nothing, and a callback that starts a new video keeps the new
        // callback that InitAndPlay stored.
        VideoCallback videoEndCallback = _videoEndCallback;
        _videoEndCallback = null;
        if (videoEndCallback != null)
            videoEndCallback();
    }

    public void InitVideoLoader()
    {
        ShowVideoLoader(true);
        updateVideoLoaderProgress(0f);
    }

    public void ShowVideoLoader(bool show)
    {
        _videoLoader.SetActive(show);
    }

    public void updateVideoLoaderProgress(float progress)
    {
        _videoLoaderProgressBar.fillAmount = progress;
    }
}

/*
 * Carries a full-screen video request: the video name, an optional end callback, and flags for
 * dismissing on click, caching, and streaming from a URL, which default to true, true and false.
 */
using UnityEngine;

public class PlayFullScreenVideoEvent : IEvent
{
    /// <summary>
    /// Fixed name the video listener switches on to route this event to playback.
    /// </summary>
    public const string NAME = "PlayFullScreenVideoEvent";

    public readonly string videoName;
    public readonly UnityVideoPlayer.VideoCallback videoEndCallback;
    public readonly bool dismissOnClick;
    public readonly bool keepVideoInCache;
    public readonly bool streamFromUrl;

    public PlayFullScreenVideoEvent(string videoName, UnityVideoPlayer.VideoCallback videoEndCallback = null, bool dismissOnClick = true, bool keepVideoInCache = true, bool streamFromUrl = false)
    {
        Debug.Log("[PlayFullScreenVideoEvent] PlayFullScreenVideoEvent " + videoName);
        this.videoName = videoName;
        this.videoEndCallback = videoEndCallback;
        this.dismissOnClick = dismissOnClick;
        this.keepVideoInCache = keepVideoInCache;
        this.streamFromUrl = streamFromUrl;
    }
    
    public string GetName()
    {
        return NAME;
    }
}

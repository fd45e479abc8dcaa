/*
 * Routes play and stop full-screen video events to the video manager by their fixed names. The
 * play event's fields are passed straight through to the manager.
 */
using UnityEngine;

public class VideoEventListener : IEventListener
{
    private VideoManager _videoManager;

    public VideoEventListener(VideoManager videoManager)
    {
        _videoManager = videoManager;
    }

    public bool HandleEvent(IEvent evt)
    {
        switch (evt.GetName())
        {
            case PlayFullScreenVideoEvent.NAME:
                HandlePlayFullScreenVideoEvent(evt as PlayFullScreenVideoEvent);
                break;
            case StopFullScreenVideoEvent.NAME:
                HandleStopFullScreenVideoEvent(evt as StopFullScreenVideoEvent);
                break;
        }
        // Other event names are ignored but still return true.
        return true;
    }

    private void HandlePlayFullScreenVideoEvent(PlayFullScreenVideoEvent videoEvent)
    {
        _videoManager.PlayFullScreenVideo(videoEvent.videoName, videoEvent.videoEndCallback, videoEvent.dismissOnClick, videoEvent.keepVideoInCache, videoEvent.streamFromUrl);
    }

    private void HandleStopFullScreenVideoEvent(StopFullScreenVideoEvent videoEvent)
    {
        // A forced stop calls ForceStopVideo; otherwise the regular StopFullScreenVideo is used.
        if (videoEvent.force)
        {
            Debug.Log("force stop");
            _videoManager.ForceStopVideo();
        }
        else
        {
            _videoManager.StopFullScreenVideo();
        }
    }
}

using UnityEngine;

/// <summary>
/// A mail's video played in a window of the mailbox (MailVideoPlayer): a UnityVideoPlayer whose picture stays
/// transparent while the video downloads and prepares, and shows once the video plays.
/// </summary>
public class WindowedVideoPlayer : UnityVideoPlayer
{
    public override void InitAndPlay(string videoUrl, AudioSource audioSource, VideoCallback prepareCompletedCallback, VideoCallback videoEndCallback, bool streamFromUrl)
    {
        base.InitAndPlay(videoUrl, audioSource, () =>
        {
            SetWindowVideoAlpha(1f);
            if (prepareCompletedCallback != null)
                prepareCompletedCallback();
        }, videoEndCallback, streamFromUrl);
    }

    public void SetWindowVideoAlpha(float alpha)
    {
        Color color = _videoImage.color;
        color.a = alpha;
        _videoImage.color = color;
    }
}

using UnityEngine;

/// <summary>
/// A mail's video played in a window over the mail (MailVideoPlayer instantiates one from its prefab for each video):
/// a UnityVideoPlayer whose picture can be faded, kept see-through until its first frame is ready, and which removes
/// itself once its video has ended or been stopped.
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
        }, () =>
        {
            if (videoEndCallback != null)
                videoEndCallback();
            Destroy(gameObject);
        }, streamFromUrl);
    }

    public void SetWindowVideoAlpha(float alpha)
    {
        Color color = _videoImage.color;
        color.a = alpha;
        _videoImage.color = color;
    }
}

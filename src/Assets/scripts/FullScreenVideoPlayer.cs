using UnityEngine;

/// <summary>
/// The full-screen video view that VideoManager instantiates from shared_base's "fullscreenvideoplayer" prefab:
/// a UnityVideoPlayer over a black background, which removes itself once its video has ended or been skipped.
/// </summary>
public class FullScreenVideoPlayer : UnityVideoPlayer
{
    [SerializeField]
    private GameObject _background;

    public RectTransform VideoRectTransform
    {
        get { return transform as RectTransform; }
    }

    public override void InitAndPlay(string videoUrl, AudioSource audioSource, VideoCallback prepareCompletedCallback, VideoCallback videoEndCallback, bool streamFromUrl)
    {
        base.InitAndPlay(videoUrl, audioSource, prepareCompletedCallback, () =>
        {
            if (videoEndCallback != null)
                videoEndCallback();
            Dispose();
        }, streamFromUrl);
    }

    public void ShowBackground(bool show)
    {
        _background.SetActive(show);
    }

    public void Dispose()
    {
        Destroy(gameObject);
    }
}

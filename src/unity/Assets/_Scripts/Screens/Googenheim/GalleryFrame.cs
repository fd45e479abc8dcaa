/*
 * Shows one painting in a frame, either gallery art with an artist banner or the player's own art
 * with edit tools. Both loaders read the icon-size image from disk, set the frame and wire a
 * click. The click reads the full-size image from the matching img folder and hands it to the
 * fullscreen callback. For gallery art, metadata stored after the image bytes is also parsed into
 * the ArtInfoData.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class GalleryFrame : MonoBehaviour {
    [SerializeField] private GalleryFrameSelector _galleryFrameSelector;
    [SerializeField] protected Button _button;
    [SerializeField] protected BannerArtistInfoView _bannerArtistInfoView;
    [SerializeField] private BannerEditToolsView _bannerEditToolsView;
    [SerializeField] private Image _winnerIcon;

    private Action<int, Texture2D> _fullscreenCallBack;
    private string _fullscreenImgPath;
    private ArtInfoData _artInfoData;

    public void LoadOtherArt(ArtInfoData artInfoData, GoogenheimModel googenheimModel, Action<int, Texture2D> fullscreenCallBack, SpriteSeedModel spriteSeedModel) {
        _artInfoData = artInfoData;
        _fullscreenCallBack = fullscreenCallBack;
        _fullscreenImgPath = googenheimModel.galleryImgDirPath;

        // Reading the icon here parses its metadata into _artInfoData before the artist banner is
        // initialised from that object below.
        Texture2D imageTexture = GetImageTexture(googenheimModel.galleryIconDirPath + _artInfoData.fileName, _artInfoData);
        _galleryFrameSelector.SetFrame(_artInfoData.frameNumber);
        _bannerEditToolsView.gameObject.SetActive(false);
        _bannerArtistInfoView.gameObject.SetActive(true);
        _bannerArtistInfoView.InitInfo(_artInfoData, spriteSeedModel, googenheimModel);

        SetArtTexture(imageTexture);
    }

    public void LoadMyArt(ArtInfoData artInfoData, GoogenheimModel googenheimModel, Action<int, Texture2D> fullscreenCallBack, Action<string> onEditMyArt, Action<string> onDeleteMyArt, Action<string> onSubmitMyArt, bool isOnline, Action onReturnOnlineRetry) {
        _artInfoData = artInfoData;
        _fullscreenCallBack = fullscreenCallBack;
        _fullscreenImgPath = googenheimModel.myCreationImgDirPath;

        _galleryFrameSelector.SetFrame(_artInfoData.frameNumber);
        _bannerArtistInfoView.gameObject.SetActive(false);
        _bannerEditToolsView.gameObject.SetActive(true);
        _bannerEditToolsView.Init(artInfoData.fileName, googenheimModel.IsArtAlreadySubmitted(_artInfoData.fileName), onEditMyArt, onDeleteMyArt, onSubmitMyArt, isOnline, onReturnOnlineRetry);

        // No ArtInfoData is passed, so no metadata is parsed from the player's own images.
        Texture2D imageTexture = GetImageTexture(googenheimModel.myCreationIconDirPath + _artInfoData.fileName);

        SetArtTexture(imageTexture);
    }

    /// <summary>
    /// Returns null when the file is missing or LoadImage cannot decode it. LoadImage replaces the
    /// 2x2 placeholder size. Metadata is parsed before decoding, so it is applied even if decoding
    /// fails.
    /// </summary>
    protected Texture2D GetImageTexture(string imagePath, ArtInfoData artInfoData = null) {
        if (!File.Exists(imagePath))
            return null;
        
        Texture2D imageTexture = new Texture2D(2, 2);
        byte[] artFileData = File.ReadAllBytes(imagePath);

        if (artInfoData != null)
            artInfoData.ParseDataFromImage(ImageMetadata.ReadDataAfterImage(artFileData));

        if (imageTexture.LoadImage(artFileData))
            return imageTexture;

        return null;
    }

    private void SetArtTexture(Texture2D imageTexture) {
        // The previous texture is cleared before the new one, which may be null, is set.
        _galleryFrameSelector.ClearArtTexture();
        _galleryFrameSelector.SetArtTexture(imageTexture);
        _button.onClick.AddListener(OnFullScreenClicked);
    }

    private void OnFullScreenClicked() {
        // The full-size file is read fresh on every click; a missing file is passed to the
        // callback as a null texture.
        Texture2D imageTexture = GetImageTexture(_fullscreenImgPath + "/" + _artInfoData.fileName);
        _fullscreenCallBack(_artInfoData.frameNumber, imageTexture);
    }

    private void OnDestroy() {
        // The null check guards against the selector reference being absent at teardown.
        if (_galleryFrameSelector != null) {
            _galleryFrameSelector.ClearArtTexture();
        }
        _button.onClick.RemoveAllListeners();
    }
}

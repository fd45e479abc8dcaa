/*
 * Shows the picture of the week as a gallery frame. It loads the thumbnail from the icon directory
 * and fills the artist banner. It enables click-to-fullscreen only when a thumbnail texture was
 * obtained. A click loads the full-size image from the gallery image directory and hands it to the
 * callback with a fixed frame number.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PicOfWeekView : GalleryFrame {
    /// <summary>
    /// Frame number passed with every full-screen request from this view.
    /// </summary>
    private const int WINNER_FRAME_NUMBER = 10;

    [SerializeField]
    private RawImage _artImage;

    private Action<int, Texture2D> _fullscreenCallBack;

    private string _fullscreenImgPath;
    private string _fileName;

    public void LoadPicOfWeekArt(GoogenheimModel googenheimModel, Action<int, Texture2D> fullscreenCallBack, SpriteSeedModel spriteSeedModel)
    {
        Debug.Log("[PicOfWeekView] LoadPicOfWeekArt");
        this._fullscreenCallBack = fullscreenCallBack;
        this._fullscreenImgPath = googenheimModel.galleryImgDirPath;
        ArtInfoData pieceInfo = new ArtInfoData(googenheimModel.GetPicOfWeek());
        this._fileName = pieceInfo.fileName;
        Texture2D artThumb = this.GetImageTexture(googenheimModel.galleryIconDirPath + pieceInfo.fileName, pieceInfo);

        this._bannerArtistInfoView.gameObject.SetActive(true);
        this._bannerArtistInfoView.InitInfo(pieceInfo, spriteSeedModel, googenheimModel);

        SetArtTexture(artThumb);
    }

    /// <summary>
    /// A null texture hides the image and adds no click listener, so the frame is not clickable.
    /// </summary>
    private void SetArtTexture(Texture2D artTexture)
    {
        if (artTexture != null)
        {
            this._artImage.texture = artTexture;
            // Each call with a texture adds another listener. OnDestroy removes them all.
            this._button.onClick.AddListener(this.OnFullScreenClicked);
            this._artImage.gameObject.SetActive(true);
        }
        else
        {
            this._artImage.gameObject.SetActive(false);
        }
    }

    private void OnFullScreenClicked()
    {
        // The full-size image is loaded on every click, not cached, and no piece info is passed.
        var artTexture = this.GetImageTexture(this._fullscreenImgPath + "/" + this._fileName, null);
        this._fullscreenCallBack.Invoke(WINNER_FRAME_NUMBER, artTexture);
    }

    /// <summary>
    /// Drops the texture reference and the click listeners when the object is destroyed.
    /// </summary>
    void OnDestroy()
    {
        if (_artImage != null)
        {
            _artImage.texture = null;
        }
        this._button.onClick.RemoveAllListeners();
    }
}

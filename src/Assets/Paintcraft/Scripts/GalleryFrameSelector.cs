/*
 * Turns a frame number into a visible frame. The number indexes the data asset, and its base type
 * is matched to a GalleryBaseFrame through two parallel arrays. Only that frame is shown and
 * tinted. The chosen frame is remembered so that texture calls reach it; before the first
 * SetFrame, those calls do nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class GalleryFrameSelector : MonoBehaviour
{
    [SerializeField]
    GalleryFrameDataModel _galleryFrameDataModel;
    [SerializeField]
    GalleryFrameBaseType[] _galleryFrameBaseTypes;
    [SerializeField]
    GalleryBaseFrame[] _galleryBaseFrames;
    
    GalleryBaseFrame _selectedFrame;

    public void SetFrame(int frameNumber)
    {
        HideAllFrames();
        _selectedFrame = null;

        // A frame number outside frameDatas throws an IndexOutOfRangeException.
        var data = _galleryFrameDataModel.frameDatas[frameNumber];
        _selectedFrame = GetGalleryBaseFrame(data.galleryFrameBaseType);
        _selectedFrame.SetFrameColor(data.color);
        _selectedFrame.gameObject.SetActive(true);
    }

    private void HideAllFrames()
    {
        for (var i = 0; i < _galleryBaseFrames.Length; i++)
        {
            _galleryBaseFrames[i].gameObject.SetActive(false);
        }
    }

    private GalleryBaseFrame GetGalleryBaseFrame(GalleryFrameBaseType galleryFrameBaseType)
    {
        // _galleryFrameBaseTypes[i] describes _galleryBaseFrames[i], so both arrays must be kept
        // in the same order.
        for (var i = 0; i < _galleryFrameBaseTypes.Length; i++)
        {
            if (_galleryFrameBaseTypes[i] == galleryFrameBaseType)
            {
                return _galleryBaseFrames[i];
            }
        }
        // Types with no match fall back to the first base frame.
        return _galleryBaseFrames[0];
    }

    public void SetArtTexture(Texture texture)
    {
        if (_selectedFrame != null) {
            _selectedFrame.SetArtTexture(texture);
        }
    }

    public void ClearArtTexture()
    {
        if (_selectedFrame != null) {
            _selectedFrame.ClearArtTexture();
        }
    }

}

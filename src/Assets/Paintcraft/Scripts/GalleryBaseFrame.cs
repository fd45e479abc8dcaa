/*
 * Shows a single frame style: a frame image that can be tinted, plus a raw image slot that holds
 * the artwork texture, both driven by GalleryFrameSelector.
 */
using UnityEngine;
using UnityEngine.UI;

public class GalleryBaseFrame : MonoBehaviour
{
    [SerializeField]
    Image _frameImg;
    
    [SerializeField]
    RawImage _artImg;

    public void SetFrameColor(Color color)
    {
        _frameImg.color = color;
    }

    public void SetArtTexture(Texture texture)
    {
        _artImg.texture = texture;
    }

    public void ClearArtTexture()
    {
        // The null check lets clearing run even when the art image is unassigned or destroyed.
        if (_artImg != null) {
            _artImg.texture = null;
        }
    }
}

/*
 * Switches the tint of the background fill and pattern between the My Art and Gallery looks. All
 * four colours are set in the inspector and default to white.
 */
using UnityEngine;
using UnityEngine.UI;

public class GalleryBackground : MonoBehaviour {
    [SerializeField] private Image _bkgColourFill;
    [SerializeField] private Image _bkgMoshiPattern;

    [SerializeField] private Color _myArtFillColor = Color.white;
    [SerializeField] private Color _myArtPatternColor = Color.white;
    [SerializeField] private Color _galleryFillColor = Color.white;
    [SerializeField] private Color _galleryPatternColor = Color.white;

    public void SetMyArtBackground() {
        _bkgColourFill.color = _myArtFillColor;
        _bkgMoshiPattern.color = _myArtPatternColor;

    }

    public void SetGalleryBackground() {
        _bkgColourFill.color = _galleryFillColor;
        _bkgMoshiPattern.color = _galleryPatternColor;
    }
}

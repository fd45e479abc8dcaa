/*
 * Shows this object and displays the given texture in its RawImage.
 */
using UnityEngine;
using UnityEngine.UI;

public class FullImageTextureRenderer : MonoBehaviour {

    [SerializeField]
    private RawImage _rawImage;

    public void Setup(Texture texture) {
        gameObject.SetActive(true);
        _rawImage.texture = texture;
    }
}

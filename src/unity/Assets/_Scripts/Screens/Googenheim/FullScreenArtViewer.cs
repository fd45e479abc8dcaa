/*
 * Full-screen panel that shows one painting in its frame. Init must run once to wire the close
 * button. OpenViewer sets the frame and texture before showing the panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class FullScreenArtViewer : MonoBehaviour {
    [SerializeField] private GalleryFrameSelector _galleryFrameSelector;
    [SerializeField] private Button _closeButton;

    public void Init() {
        _closeButton.onClick.AddListener(CloseViewer);
    }

    public void OpenViewer(int frameNumber, Texture2D texture) {
        _galleryFrameSelector.SetFrame(frameNumber);
        _galleryFrameSelector.SetArtTexture(texture);
        gameObject.SetActive(true);
    }

    private void CloseViewer() {
        _galleryFrameSelector.ClearArtTexture();
        // Runs after the frame drops its texture, so Unity can unload assets that are no longer
        // referenced before the panel hides.
        Resources.UnloadUnusedAssets();
        gameObject.SetActive(false);
    }

    private void OnDestroy() {
        _closeButton.onClick.RemoveAllListeners();
    }
}

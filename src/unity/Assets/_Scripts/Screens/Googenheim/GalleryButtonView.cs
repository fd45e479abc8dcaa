/*
 * Exposes the gallery button and sets its localized label on Awake.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GalleryButtonView : MonoBehaviour {
    [SerializeField] private TextMeshProUGUI _label;
    [SerializeField] private Button _button;
    public Button button {
        get { return _button; }
    }

    private void Awake() {
        _label.text = LocalizationManager.GetText("googenheim_gallery_gallery_button");
    }
}

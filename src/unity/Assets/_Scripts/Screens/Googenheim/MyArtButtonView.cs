/*
 * Sets the My Art button's localized label on Awake. Init sets its thumbnail from the adopted
 * moshling's file name, so adoptedMoshlingInfo must already be set in the model.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MyArtButtonView : MonoBehaviour {
    [SerializeField] private TextMeshProUGUI _label;
    [SerializeField] private Image _moshlingThumbnail;
    [SerializeField] private Button _button;
    public Button button {
        get { return _button; }
    }

    private void Awake() {
        _label.text = LocalizationManager.GetText("googenheim_gallery_art_button");
    }

    public void Init(GoogenheimModel googenheimModel) {
        _moshlingThumbnail.sprite = MoshlingLoader.GetThumbnail(googenheimModel.adoptedMoshlingInfo.filename);
    }
}

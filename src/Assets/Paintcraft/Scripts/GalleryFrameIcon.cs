/*
 * Button for one frame choice, which forwards its inspector-set frame number to the popup when
 * clicked.
 */
using UnityEngine;
using UnityEngine.UI;

public class GalleryFrameIcon : MonoBehaviour
{
    [SerializeField]
    FramePickerPopUp _framePickerPopUp;

    [SerializeField]
    Image _tickSelect;

    [SerializeField]
    int _frameNumber;

    public void Untick(){
        _tickSelect.gameObject.SetActive(false);
    }

    public void Tick()
    {
        _tickSelect.gameObject.SetActive(true);
    }

    public void OnButtonClicked()
    {
        _framePickerPopUp.OnChangeFrame(_frameNumber);
        // Has to come after OnChangeFrame, because that call unticks every icon, this one
        // included.
        _tickSelect.gameObject.SetActive(true);
    }
}

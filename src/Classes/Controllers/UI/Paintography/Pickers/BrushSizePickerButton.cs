/*
 * Passes the size value to the size panel and makes the preview image a square of the size the
 * panel returns.
 */
using UnityEngine;
using UnityEngine.UI;

public class BrushSizePickerButton : MonoBehaviour
{
    [SerializeField] RectTransform _img;
    [SerializeField] SizePickerPanelView _sizePickerPanelView;

    public void SetScale(float sizeValue)
    {
        float size = _sizePickerPanelView.SetSelectedSize(sizeValue);
        _img.sizeDelta = new Vector2(size, size);
    }
}

using UnityEngine;

/// <summary>
/// The size panel: its buttons show the brush's size in the drawing's colour; a tapped one sets the line's scale.
/// </summary>
public class SizePickerPanelView : MonoBehaviour
{
    [SerializeField] GoogenheimDrawingController _googenheimDrawingController;
    [SerializeField] SizeView[] _sizeViews;

    public void Show(bool show)
    {
        gameObject.SetActive(show);
    }

    public bool IsOpen()
    {
        return gameObject.activeSelf;
    }

    public void SetAllButtonsColors(Color color)
    {
        for (int i = 0; i < _sizeViews.Length; i++)
        {
            _sizeViews[i].UpdateColor(color);
        }
    }

    public void OnSizePickerChange(float sizeValue)
    {
        _googenheimDrawingController.OnSizeChange(sizeValue);
    }

    /// <summary>The on-screen size of the button for this scale (the nearest one), which the size button copies.</summary>
    public float SetSelectedSize(float sizeValue)
    {
        SizeView selected = _sizeViews[0];
        for (int i = 1; i < _sizeViews.Length; i++)
        {
            if (Mathf.Abs(_sizeViews[i].GetSizeValue() - sizeValue) < Mathf.Abs(selected.GetSizeValue() - sizeValue))
            {
                selected = _sizeViews[i];
            }
        }
        return selected.GetRectTransfromSizeValue();
    }
}

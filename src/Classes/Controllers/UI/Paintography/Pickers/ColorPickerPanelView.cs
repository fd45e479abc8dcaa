using UnityEngine;

/// <summary>
/// The colour panel: a tapped swatch becomes the drawing's colour and the only one ticked.
/// </summary>
public class ColorPickerPanelView : MonoBehaviour
{
    [SerializeField] GoogenheimDrawingController _googenheimDrawingController;
    [SerializeField] ColorSwatchView[] _colorSwatchViews;

    public void Show(bool show)
    {
        gameObject.SetActive(show);
    }

    public bool IsOpen()
    {
        return gameObject.activeSelf;
    }

    public void SetStartingColor(int swatchIndex)
    {
        UntickAll();
        _colorSwatchViews[swatchIndex].Tick();
    }

    public void OnColorPickerChange(Color color)
    {
        UntickAll();
        _googenheimDrawingController.OnColorChange(color);
    }

    private void UntickAll()
    {
        for (int i = 0; i < _colorSwatchViews.Length; i++)
        {
            _colorSwatchViews[i].Untick();
        }
    }
}

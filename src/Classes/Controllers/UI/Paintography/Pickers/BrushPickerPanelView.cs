using UnityEngine;

/// <summary>
/// The brush panel: its brushes show the drawing's colour; a tapped one becomes the line's brush.
/// </summary>
public class BrushPickerPanelView : MonoBehaviour
{
    [SerializeField] GoogenheimDrawingController _googenheimDrawingController;
    [SerializeField] BrushView[] _brushViews;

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
        for (int i = 0; i < _brushViews.Length; i++)
        {
            _brushViews[i].UpdateColor(color);
        }
    }

    public void OnBrushPickerChange(PaintCraft.Tools.Brush brush)
    {
        _googenheimDrawingController.OnBrushChange(brush);
    }
}

/*
 * Holds one brush and its colour preview; OnBrushChange reports that brush to the brush picker
 * panel, and UpdateColor retints the preview.
 */
using UnityEngine;
using UnityEngine.UI;

public class BrushView : MonoBehaviour
{
    [SerializeField] PaintCraft.Tools.Brush _brush;
    [SerializeField] Image _color;
    [SerializeField] BrushPickerPanelView _brushPickerPanelView;

    public void UpdateColor(Color color)
    {
        _color.color = color;
    }

    public void OnBrushChange()
    {
        _brushPickerPanelView.OnBrushPickerChange(_brush);
    }
}

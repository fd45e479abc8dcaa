/*
 * A colour swatch with a tick mark; choosing it sends its image colour to the colour picker panel
 * and then shows its own tick.
 */
using UnityEngine;
using UnityEngine.UI;

public class ColorSwatchView : MonoBehaviour
{
    [SerializeField] Image _color;
    [SerializeField] Image _tick;
    [SerializeField] ColorPickerPanelView _colorPickerPanelView;

    public void Untick()
    {
        _tick.gameObject.SetActive(false);
    }

    public void Tick()
    {
        _tick.gameObject.SetActive(true);
    }

    public void OnColorPickerChange()
    {
        _colorPickerPanelView.OnColorPickerChange(_color.color);
        Tick();
    }
}

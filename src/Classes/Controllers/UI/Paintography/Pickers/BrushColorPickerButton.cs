/*
 * Tints the button's image with the chosen brush colour.
 */
using UnityEngine;
using UnityEngine.UI;

public class BrushColorPickerButton : MonoBehaviour
{
    [SerializeField] Image _color;

    public void SetColor(Color color)
    {
        _color.color = color;
    }
}

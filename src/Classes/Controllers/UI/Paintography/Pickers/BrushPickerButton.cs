/*
 * Swaps the button's sprite to match the selected brush by its name; the ink, brush and pencil
 * tools each map to one sprite, and any other name leaves the sprite unchanged.
 */
using UnityEngine;
using UnityEngine.UI;

public class BrushPickerButton : MonoBehaviour
{
    [SerializeField] Image _imgButton;

    [SerializeField] Sprite _normalBrush;
    [SerializeField] Sprite _softBrush;
    [SerializeField] Sprite _textureBrush;

    public void SetBrush(PaintCraft.Tools.Brush brush)
    {
        switch (brush.name)
        {
            case "Ink Tool":
                _imgButton.sprite = _normalBrush;
                break;

            case "Brush Tool":
                _imgButton.sprite = _softBrush;
                break;

            case "Pencil Tool":
                _imgButton.sprite = _textureBrush;
                break;
        }
    }
}

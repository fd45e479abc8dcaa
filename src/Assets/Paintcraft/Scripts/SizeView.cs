/*
 * One size option in the size panel: a click sends its inspector-set size value to
 * SizePickerPanelView, and the panel can recolor its swatch and read its width and value.
 */
using UnityEngine;
using UnityEngine.UI;
using PaintCraft.Tools;

public class SizeView : MonoBehaviour
{
	[SerializeField]
	float _sizeValue;
	[SerializeField]
	RectTransform _rectTransform;
	[SerializeField]
	Image _color;
	
	[SerializeField]
	SizePickerPanelView _sizePickerPanelView;

	public void UpdateColor(Color color)
	{
		_color.color = color;
	}

	public void OnSizeChange()
	{
        _sizePickerPanelView.OnSizePickerChange(_sizeValue);
	}
	
	public float GetSizeValue()
	{
		return _sizeValue;
	}
	
	public float GetRectTransfromSizeValue()
	{
		// Returns the swatch's RectTransform width, not the brush size value.
		return _rectTransform.sizeDelta.x;
	}
}

/*
 * Zoom button that plays a down or up animation and shows a percentage label while zoom mode is
 * on. The label is refreshed by the camera resize callback registered in Awake.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using PaintCraft.Controllers;

public class ZoomPickerButton : MonoBehaviour
{
	const float MAX_ZOOM_IN = 96f;
	const float MAX_ZOOM_OUT = 384f;

	[SerializeField]
	Animator _animator;
	[SerializeField]
	TextMeshProUGUI _scaleLabel;
	[SerializeField]
	ScreenCameraController _screenCameraController;

	void Awake()
	{
        _screenCameraController.CameraSize.SetOnCameraResizeCallback(OnCameraResizeCallback);
	}

	public void SetZoomButtonDown()
	{
		_animator.SetTrigger("goDown");
		_scaleLabel.gameObject.SetActive(true);
	}

	public void SetZoomButtonUp()
	{
		_animator.SetTrigger("goUp");
		_scaleLabel.gameObject.SetActive(false);
	}

	private void OnCameraResizeCallback(float size)
	{
		// Camera size 384 maps to 100% and 96 maps to 200%, since 384 - 96 = 288; for example,
		// size 240 gives 100 + 144 * 100 / 288 = 150%.
		float percentUnit = 100 + ((MAX_ZOOM_OUT - size) * 100f / 288f);
		_scaleLabel.text = (Mathf.RoundToInt(percentUnit)).ToString() + "%";
	}
}

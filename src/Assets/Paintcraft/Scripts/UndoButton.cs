/*
 * Enables the undo button on each frame only while the canvas undo manager reports an undo step.
 */
using PaintCraft.Controllers;
using UnityEngine;
using UnityEngine.UI;

public class UndoButton : MonoBehaviour
{
	[SerializeField]
	Button _button;
	[SerializeField]
	private CanvasController _canvasController;

	private void UpdateButtonStatus()
	{
		_button.interactable = _canvasController.UndoManager.HasUndo();
	}

	// Update is called once per frame
	void Update()
	{
		UpdateButtonStatus();
	}
}

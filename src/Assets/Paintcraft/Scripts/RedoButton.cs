/*
 * Polls the canvas undo manager every frame and enables the redo button only while a redo step
 * exists.
 */
using PaintCraft.Controllers;
using UnityEngine;
using UnityEngine.UI;

public class RedoButton : MonoBehaviour
{
	[SerializeField]
	Button _button;

	[SerializeField]
	private CanvasController _canvasController;

	public void UpdateButtonStatus()
	{
		_button.interactable = _canvasController.UndoManager.HasRedo();
    }

    // Update is called once per frame
    void Update()
    {
        UpdateButtonStatus();
    }
}

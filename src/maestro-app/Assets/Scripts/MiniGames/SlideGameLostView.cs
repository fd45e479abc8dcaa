/*
 * Shows the lose popup and runs the caller's action for whichever of its two buttons is pressed
 * first. Each press runs its action and then clears the listeners on both buttons, so one Setup
 * call yields at most one action.
 */
using UnityEngine;
using UnityEngine.UI;

public class SlideGameLostView : MonoBehaviour
{
    [SerializeField] private Button _okButton = null;
    [SerializeField] private Button _cancelButton = null;

    private System.Action _onOkPressed;
    private System.Action _onCancelPressed;

    public void Setup(System.Action onOkPressed, System.Action onCancelPressed)
    {
        _onOkPressed = onOkPressed;
        _onCancelPressed = onCancelPressed;

        _okButton.onClick.AddListener(OKPressed);
        _cancelButton.onClick.AddListener(CancelPressed);

        gameObject.SetActive(true);
    }

    private void OKPressed()
    {
        // The action runs before the listeners are removed.
        _onOkPressed();
        RemoveListeners();
    }

    private void CancelPressed()
    {
        _onCancelPressed();
        RemoveListeners();
    }

    private void RemoveListeners()
    {
        _okButton.onClick.RemoveAllListeners();
        _cancelButton.onClick.RemoveAllListeners();
    }
}

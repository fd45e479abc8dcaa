/*
 * Yes/no prompt for removing a friend. SetupAndShow stores the callback, hooks up both buttons and
 * activates the object. Either button closes the prompt, and only Yes runs the callback first.
 * Closing strips all button listeners, so the next show does not add handlers on top of old ones.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class RemoveFriendPromptView : MonoBehaviour
{
    [SerializeField] private Button _yesButton;
    [SerializeField] private Button _noButton;

    private Action _onRemoveFriendCallback;

    public void SetupAndShow(Action onRemoveFriendCallback)
    {
        _onRemoveFriendCallback = onRemoveFriendCallback;

        _yesButton.onClick.AddListener(OnConfirmPressed);
        _noButton.onClick.AddListener(OnCancelPressed);

        gameObject.SetActive(true);
    }

    private void OnConfirmPressed()
    {
        _onRemoveFriendCallback();
        ClosePopUp();
    }

    private void OnCancelPressed()
    {
        ClosePopUp();
    }

    private void ClosePopUp()
    {
        _yesButton.onClick.RemoveAllListeners();
        _noButton.onClick.RemoveAllListeners();
        gameObject.SetActive(false);
    }
}

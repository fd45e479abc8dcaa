/*
 * Setup wires the confirm button, the cancel button and the back button, and the back button acts
 * as cancel. Each handler first removes every listener, so later taps or back presses no longer
 * reach the popup. It then destroys the popup and calls its callback, and neither callback is
 * null-checked, so both must be given.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A popup asking the player to confirm: localized title and message, a confirm and a cancel button.
/// Either button closes it, then runs onConfirm or onCancel.
/// </summary>
public class GenericConfirmationView : MonoBehaviour
{
    [SerializeField]
    private Text _titleLabel;

    [SerializeField]
    private Text _messageLabel;

    [SerializeField]
    private Button _confirmButton;

    [SerializeField]
    private Button _cancelButton;

    private Action _onConfirm;
    private Action _onCancel;

    public void Setup(string titleKey, string messageKey, Action onConfirm, Action onCancel)
    {
        _onConfirm = onConfirm;
        _onCancel = onCancel;
        _titleLabel.text = LocalizationManager.GetText(titleKey);
        _messageLabel.text = LocalizationManager.GetText(messageKey);
        _confirmButton.onClick.AddListener(OnConfirmPressed);
        _cancelButton.onClick.AddListener(OnCancelPressed);
        // This receiver must be removed again in RemoveListeners, or the back button keeps calling
        // it.
        BackButtonManager.Instance.AddReceiver(OnCancelPressed);
    }

    private void OnConfirmPressed()
    {
        RemoveListeners();
        // Destroy takes effect at the end of the frame, so the callback below still runs on a live
        // object.
        Destroy(gameObject);
        _onConfirm();
    }

    private void OnCancelPressed()
    {
        RemoveListeners();
        Destroy(gameObject);
        _onCancel();
    }

    private void RemoveListeners()
    {
        _confirmButton.onClick.RemoveListener(OnConfirmPressed);
        _cancelButton.onClick.RemoveListener(OnCancelPressed);
        BackButtonManager.Instance.RemoveReceiver(OnCancelPressed);
    }
}

using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A popup telling the player something went wrong: localized title and message, and an OK button that closes it.
/// </summary>
public class ErrorPopUpView : MonoBehaviour
{
    [SerializeField]
    private Text _titleLabel;

    [SerializeField]
    private Text _messageLabel;

    [SerializeField]
    private Button _okButton;

    private Action _onDismissed;

    public void Setup(string titleKey, string messageKey, Action onDismissed)
    {
        _onDismissed = onDismissed;
        _titleLabel.text = LocalizationManager.GetText(titleKey);
        _messageLabel.text = LocalizationManager.GetText(messageKey);
        _okButton.onClick.AddListener(OnOkPressed);
        BackButtonManager.Instance.AddReceiver(OnOkPressed);
    }

    private void OnOkPressed()
    {
        _okButton.onClick.RemoveListener(OnOkPressed);
        BackButtonManager.Instance.RemoveReceiver(OnOkPressed);
        Destroy(gameObject);
        _onDismissed();
    }
}

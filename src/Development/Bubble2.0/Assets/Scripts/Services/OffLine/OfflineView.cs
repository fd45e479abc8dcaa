using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The popup shown when something needs the network: its message is the localized custom text
/// (the prefab's own text while the texts aren't loaded), retry and, outside the main scenes, cancel.
/// </summary>
public class OfflineView : MonoBehaviour
{
    [SerializeField]
    private Text _messageLabel;

    [SerializeField]
    private Button _retryButton;

    [SerializeField]
    private Button _cancelButton;

    private Action _onRetry;
    private Action _onCancel;

    public void Setup(string customText, Action onRetry, Action onCancel, bool showCancelButton)
    {
        Debug.LogWarning("[OfflineView] Setup " + customText);
        _onRetry = onRetry;
        _onCancel = onCancel;

        if (LocalizationManager.IsInitialised())
        {
            string message = LocalizationManager.GetText(customText);
            if (!string.IsNullOrEmpty(message))
            {
                _messageLabel.text = message;
            }
        }

        _cancelButton.gameObject.SetActive(showCancelButton);
        _retryButton.onClick.AddListener(OnRetryPressed);
        _cancelButton.onClick.AddListener(OnCancelPressed);
    }

    private void OnRetryPressed()
    {
        Close();
        if (_onRetry != null)
        {
            _onRetry();
        }
    }

    private void OnCancelPressed()
    {
        Close();
        if (_onCancel != null)
        {
            _onCancel();
        }
    }

    private void Close()
    {
        _retryButton.onClick.RemoveListener(OnRetryPressed);
        _cancelButton.onClick.RemoveListener(OnCancelPressed);
        Destroy(gameObject);
    }
}

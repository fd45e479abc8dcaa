/*
 * Shows a backup menu whose visible controls follow the auth controller's backup status. Enabled
 * shows delete; disabled shows register and login; pending verification shows resend and, while
 * under a change limit, change email. Setup routes every button and the back button to the opt-in
 * controller, except delete, which first asks for confirmation here. RefreshMenu reads the status
 * again on each call, so the controller calls it after operations that change the status. Close
 * unregisters the back button, removes the button listeners and destroys the menu.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class SaveBackupMenuView : MonoBehaviour
{
	/// <summary>
	/// The change-email button is shown only while the stored change count is below this value, so
	/// two changes are allowed.
	/// </summary>
	private const int MAX_EMAIL_CHANGE = 2;
	[SerializeField]
	private Button _registerButton;

	[SerializeField]
	private Button _loginButton;

	[SerializeField]
	private Button _cancelButton;

	[SerializeField]
	private Button _deleteBackupsButton;

	[SerializeField]
	private GameObject _resendVerificationGroup;
	
	[SerializeField]
	private Button _resendVerificationButton;

	[SerializeField]
	private Button _changeEmailButton;

	[SerializeField]
	private Text _statusMessage;

	[SerializeField]
	private GameObject _backupEnabledGroup;

	[SerializeField]
	private GameObject _backupDisabledGroup;

	[SerializeField]
	private GameObject _backupEnabledSignUpGroup;

	[SerializeField]
	private GenericConfirmationView _confirmationViewPrefab;

	private SaveBackupOptInController _controller;

	/// <summary>
	/// Restore-only mode hides the sign-up group, the status text and the register button whatever
	/// the status is.
	/// </summary>
	private bool _showOnlyRestore;

	public void Setup(SaveBackupOptInController controller, bool showOnlyRestore)
	{
		_controller = controller;
		_showOnlyRestore = showOnlyRestore;

		_loginButton.onClick.AddListener(controller.ShowLoginView);
		_registerButton.onClick.AddListener(controller.ShowParentalGate);
		_deleteBackupsButton.onClick.AddListener(ShowDeleteAllPopUp);
		_resendVerificationButton.onClick.AddListener(controller.ResendVerificationEmail);
		_changeEmailButton.onClick.AddListener(controller.ChangeEmail);
		_cancelButton.onClick.AddListener(controller.Destroy);
		_cancelButton.gameObject.SetActive(true);
		BackButtonManager.Instance.AddReceiver(controller.Destroy);

		RefreshMenu();
	}

	public void RefreshMenu()
	{
		SaveBackupStatus saveBackupStatus = FirebaseUtil.AuthController.saveBackupStatus;

		// Unity's overloaded comparison makes a destroyed component equal to null, so a refresh
		// that arrives from a callback after Close does nothing.
		if (this != null)
		{
			if (_showOnlyRestore) {
				_backupEnabledSignUpGroup.gameObject.SetActive(false);
				_statusMessage.gameObject.SetActive(false);
			}
			_deleteBackupsButton.gameObject.SetActive(saveBackupStatus == SaveBackupStatus.ENABLED);
			_backupEnabledGroup.gameObject.SetActive(saveBackupStatus == SaveBackupStatus.ENABLED);
			if (!_showOnlyRestore) {
				_registerButton.gameObject.SetActive(saveBackupStatus == SaveBackupStatus.DISABLED);
			} else {
				_registerButton.gameObject.SetActive(false);
			}
			_loginButton.gameObject.SetActive(saveBackupStatus == SaveBackupStatus.DISABLED);
			_backupDisabledGroup.gameObject.SetActive(saveBackupStatus == SaveBackupStatus.DISABLED);
			_resendVerificationGroup.gameObject.SetActive(saveBackupStatus == SaveBackupStatus.PENDING_VERIFICATION);

			// The change-email button is updated only in the pending state; under any other status
			// it keeps the visibility it last had.
			if (saveBackupStatus == SaveBackupStatus.PENDING_VERIFICATION) {
				// Example: a stored count of "1" shows the button and a count of "2" hides it.
				if (int.Parse(PersistanceSystem.GetValueFor(PersistanceKey.TOTAL_CHANGED_EMAIL)) < MAX_EMAIL_CHANGE) {
					_changeEmailButton.gameObject.SetActive(true);
				} else {
					_changeEmailButton.gameObject.SetActive(false);
				}
			}

			switch (saveBackupStatus)
			{
				case SaveBackupStatus.ENABLED:
					_statusMessage.text = LocalizationManager.GetText("ui_save_enabled");
					break;
				case SaveBackupStatus.DISABLED:
					_statusMessage.text = LocalizationManager.GetText("ui_save_disabled");
					break;
				case SaveBackupStatus.PENDING_VERIFICATION:
					{
						// The pending message is formatted with the stored save user.
						string valueFor = PersistanceSystem.GetValueFor(PersistanceKey.SAVE_USER);
						_statusMessage.text = string.Format(LocalizationManager.GetText("ui_save_pending"), valueFor);
						break;
					}
			}
		}
	}

	public void Close()
	{
		BackButtonManager.Instance.RemoveReceiver(Close);
		BackButtonManager.Instance.RemoveReceiver(_controller.Destroy);
		_loginButton.onClick.RemoveAllListeners();
		_registerButton.onClick.RemoveAllListeners();
		_deleteBackupsButton.onClick.RemoveAllListeners();
		_resendVerificationButton.onClick.RemoveAllListeners();
		_changeEmailButton.onClick.RemoveAllListeners();
		_cancelButton.onClick.RemoveAllListeners();
		UnityEngine.Object.Destroy(base.gameObject);
	}

	public void ToggleMenuButtonsEnabled(bool enabled)
	{
		_loginButton.interactable = enabled;
		_registerButton.interactable = enabled;
		_deleteBackupsButton.interactable = enabled;
		// The resend and change-email buttons are not affected.
		_cancelButton.interactable = enabled;
	}

	public void ToggleCancelButtonVisible(bool visible)
	{
		_cancelButton.gameObject.SetActive(visible);
	}

	private void ShowDeleteAllPopUp()
	{
		ToggleMenuButtonsEnabled(false);
		GenericConfirmationView confirmationView = UnityEngine.Object.Instantiate(_confirmationViewPrefab);
		confirmationView.transform.SetParent(base.transform, false);
		// Confirm runs the controller's delete, which re-enables the buttons on success; the other
		// callback re-enables them here.
		confirmationView.Setup("ui_warning", "ui_save_delete_all_confirmation", _controller.DeleteBackupAndData, delegate
		{
			UnityEngine.Object.Destroy(confirmationView);
			ToggleMenuButtonsEnabled(true);
		});
	}
}

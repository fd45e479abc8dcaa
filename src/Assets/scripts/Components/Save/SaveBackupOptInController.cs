/*
 * Drives the save backup flow from the menu. Setup stores the dismissal callback, asks the auth
 * controller to check email verification and sets up the menu, which refreshes when the check
 * reports back. Login and registration both check connectivity first, and registration also passes
 * through a parental gate and the legal opt-in before the form appears. The form's details go to
 * the auth controller: success opens a confirmation screen, and failure maps the error key to an
 * error popup. At most one credentials view is held, and it is closed before a confirmation screen
 * appears. Destroy closes the menu and reports dismissal.
 */
using System;
using UnityEngine;

public class SaveBackupOptInController : MonoBehaviour
{
	[SerializeField]
	[Header("Instances")]
	private SaveBackupMenuView _menuView;

	[SerializeField]
	[Header("Prefabs")]
	private CredentialsView _registrationViewPrefab;

	[SerializeField]
	private CredentialsView _loginViewPrefab;

	[SerializeField]
	private SaveLegalOptInView _legalOptInPrefab;

	[SerializeField]
	private SaveBackupConfirmationScreen _confirmationPrefab;

	/// <summary>
	/// Holds the open login or registration form, or null; the closing paths null it so the error
	/// popup never touches a closed view.
	/// </summary>
	private CredentialsView _credentialsView;

	private Action _onDismissed;

	public void Setup(Action onDismissed, bool showOnlyRestore=false)
	{
		Debug.Log("[SaveBackupOptInController] Setup");
		_onDismissed = onDismissed;
		CheckForEmailVerification();
		_menuView.Setup(this,showOnlyRestore);
	}

	private void CheckForEmailVerification()
	{
		Debug.Log("[SaveBackupOptInController] CheckForEmailVerification");
		FirebaseUtil.AuthController.CheckForEmailVerification(OnStatusChanged);
	}

	/// <summary>
	/// The verification result is unused because the menu reads the status again itself.
	/// </summary>
	private void OnStatusChanged(bool isVerified)
	{
		_menuView.RefreshMenu();
	}

	public void Destroy()
	{
		_menuView.Close();
		_onDismissed();
	}

	public void ShowLoginView()
	{
		// When offline, the controller hides itself and raises an offline event whose retry calls
		// back here and whose other option ends the whole flow.
		if (OffLineController.isOnline) {
			gameObject.SetActive(true);
			_menuView.ToggleMenuButtonsEnabled(false);
			_credentialsView = UnityEngine.Object.Instantiate(_loginViewPrefab);
			_credentialsView.transform.SetParent(transform, false);
			_credentialsView.Setup(OnLoginDetailsEntered, OnLoginScreenDismissed);
		} else {
			gameObject.SetActive(false);
			Singleton<EventManager>.Instance.TriggerEvent(new OffLineEvent("offline_setting_restore", delegate {
				ShowLoginView();
			}, delegate {
				Destroy();
			}));
		}
	}

	public void ShowParentalGate()
	{
		if (OffLineController.isOnline) {
			gameObject.SetActive(true);
			Singleton<EventManager>.Instance.TriggerEvent(new ParentalGateEvent(delegate {
				ShowMarketingOptInView();
			}, delegate {
			}));
		} else {
			gameObject.SetActive(false);
			Singleton<EventManager>.Instance.TriggerEvent(new OffLineEvent("offline_setting_backup", delegate {
				ShowParentalGate();
			}, delegate {
				Destroy();
			}));
		}
	}

	private void ShowMarketingOptInView()
	{
		SaveLegalOptInView saveLegalOptInView = UnityEngine.Object.Instantiate(_legalOptInPrefab);
		saveLegalOptInView.transform.SetParent(transform, false);
		saveLegalOptInView.Setup(ShowRegistrationView);
	}

	public void ShowRegistrationView()
	{
		_menuView.ToggleCancelButtonVisible(false);
		_credentialsView = UnityEngine.Object.Instantiate(_registrationViewPrefab);
		_credentialsView.transform.SetParent(transform, false);
		_credentialsView.Setup(OnRegistrationDetailsEntered, OnRegistrationViewClosed);
	}

	private void OnRegistrationViewClosed()
	{
		// Backing out of registration returns to the legal opt-in step, not to the menu.
		ShowMarketingOptInView();
		_credentialsView.Close();
		_credentialsView = null;
		_menuView.ToggleCancelButtonVisible(true);
	}

	private void OnLoginScreenDismissed()
	{
		_credentialsView.Close();
		_credentialsView = null;
		_menuView.ToggleMenuButtonsEnabled(true);
	}

	private void OnRegistrationDetailsEntered(string email, string password)
	{
		Debug.Log("[SaveBackupOptInController] OnRegistrationDetailsEntered ");
		FirebaseUtil.AuthController.RegisterUser(email, password, OnRegistrationSuccess, OnRegistrationFailed);
	}

	private void OnRegistrationSuccess()
	{
		Debug.Log("[SaveBackupOptInController] OnRegistrationSuccess ");
		// Registration shows the marketing toggle, and on dismissal verification is checked again
		// before the flow closes.
		CreateConfirmationView().Setup("ui_save_registration_complete", true, delegate
		{
			CheckForEmailVerification();
			Destroy();
		});
	}

	private void OnRegistrationFailed(string error)
	{
		Debug.Log("[SaveBackupOptInController] OnRegistrationFailed ");
		if (error == "EMAIL_EXISTS") {
			OnError("ui_save_error_email_exists", true);
		} else {
			OnError("ui_membership_status_error", true);
		}
	}

	private void OnLoginDetailsEntered(string email, string password)
	{
		Debug.Log("[SaveBackupOptInController] OnLoginDetailsEntered ");
		FirebaseUtil.AuthController.RetrieveUserData(email, password, OnLoginSuccess, OnRetrieveUserDataError);
	}

	private void OnLoginSuccess()
	{
		Debug.Log("[SaveBackupOptInController] OnLoginSuccess ");
		// The cache folders are cleared, and dismissing the confirmation quits the application
		// rather than returning to the menu.
		GoogenheimModel.ClearAllCacheFolders();
		CreateConfirmationView().Setup("ui_save_data_restore_confirmation", false, delegate
		{
			Application.Quit();
		});
	}

	private void OnRetrieveUserDataError(string errorKey)
	{
		Debug.Log("[SaveBackupOptInController] OnRetrieveUserDataError ");
		// Example: "EMAIL_NOT_FOUND" reports invalid credentials and leaves the login form open
		// and re-enabled, while "NO_DATA" and unknown keys close the whole flow after the popup.
		switch (errorKey) {
		case "EMAIL_NOT_FOUND":
			OnError("ui_save_error_credentials_invalid");
			break;
		case "INVALID_PASSWORD":
			OnError("ui_save_passwords_dont_match");
			break;
		case "NO_DATA":
			OnError("ui_save_error_no_save_data", true);
			break;
		default:
			OnError("ui_membership_status_error", true);
			break;
		}
	}

	private SaveBackupConfirmationScreen CreateConfirmationView()
	{
		Debug.Log("[SaveBackupOptInController] CreateConfirmationView");
		// Closing the form here also unregisters its back-button receiver.
		if (_credentialsView != null) {
			_credentialsView.Close();
			_credentialsView = null;
		}
		SaveBackupConfirmationScreen saveBackupConfirmationScreen = UnityEngine.Object.Instantiate(_confirmationPrefab);
		saveBackupConfirmationScreen.transform.SetParent(transform, false);
		return saveBackupConfirmationScreen;
	}

	private void OnError(string errorMessageKey, bool closeAfter = false)
	{
		ErrorPopUpView errorPopUpView = UnityEngine.Object.Instantiate(Singleton<AssetBundleLibrary>.Instance.LoadErrorPopUpPrefab(), base.transform);
		// Dismissal re-enables the credentials form, which was locked when the details were
		// submitted, and then ends the flow if requested.
		errorPopUpView.Setup("ui_save_generic_error_title", errorMessageKey, delegate {
			if (_credentialsView != null) {
				_credentialsView.ToggleInteractable(true);
			}
			if (closeAfter) {
				Destroy();
			}
		});
	}

	public void DeleteBackupAndData()
	{
		Debug.Log("[SaveBackupOptInController] DeleteBackupAndData ");
		FirebaseUtil.AuthController.DeleteAllPlayerData(OnDeleteAllSuccess);
	}

	public void CompleteRegistration()
	{
		Debug.Log("[SaveBackupOptInController] CompleteRegistration ");
		string valueFor = PersistanceSystem.GetValueFor(PersistanceKey.SAVE_USER);
		string valueFor2 = PersistanceSystem.GetValueFor(PersistanceKey.SAVE_PASS);
		// Reuses the registration path with the stored save user and password.
		OnRegistrationDetailsEntered(valueFor, valueFor2);
	}

	public void ResendVerificationEmail()
	{
		Debug.Log("[SaveBackupOptInController] ResendVerificationEmail ");
		// A successful resend reuses the registration confirmation screen.
		FirebaseUtil.AuthController.ResendVerificationEmail(OnRegistrationSuccess, OnReSendVerificationEmailFailed);
	}

	public void ChangeEmail()
	{
		Debug.Log("[SaveBackupOptInController] ChangeEmail ");
		// On success the stored change count is read, incremented and written back as a string;
		// this count limits the menu's change-email button.
		FirebaseUtil.AuthController.ChangeRegistrationEmail(delegate {
			_menuView.RefreshMenu();
			int num = int.Parse(PersistanceSystem.GetValueFor(PersistanceKey.TOTAL_CHANGED_EMAIL));
			num++;
			PersistanceSystem.PersistData(PersistanceKey.TOTAL_CHANGED_EMAIL, num.ToString());
		});
	}

	public void OnReSendVerificationEmailFailed(string error)
	{
		Debug.Log("[SaveBackupOptInController] OnReSendVerificationEmailFailed ");
		// The raw error string is used as the localization key, and the flow closes after the
		// popup.
		OnError(error, true);
	}

	private void OnDeleteAllSuccess()
	{
		Debug.Log("[SaveBackupOptInController] OnDeleteAllSuccess ");
		DisableSaveBackups();
		_menuView.ToggleMenuButtonsEnabled(true);
	}

	private void DisableSaveBackups()
	{
		Debug.Log("[SaveBackupOptInController] DisableSaveBackups ");
		// Only the marketing opt-in is reset locally; the menu then reads the backup status again.
		PersistanceSystem.PersistData(PersistanceKey.MARKETING_OPT_IN, "0");
		_menuView.RefreshMenu();
	}
}

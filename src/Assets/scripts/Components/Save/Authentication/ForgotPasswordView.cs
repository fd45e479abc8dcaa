/*
 * Sends a password reminder for the address typed into a single email field. Continue validates
 * the address, locks the field and button, and waits for the auth controller's callback. On
 * success the entry group is swapped for a confirmation that shows the address, and Continue
 * becomes an OK that closes the view. On failure an error popup opens, and dismissing it unlocks
 * the form. Cancel and the back button both remove the back-button receiver and destroy the view.
 */
using UnityEngine;
using UnityEngine.UI;

public class ForgotPasswordView : MonoBehaviour
{
	[SerializeField]
	private Button _cancelButton;

	[SerializeField]
	private Button _continueButton;

	[SerializeField]
	private InputField _emailInput;

	[SerializeField]
	private Text _warningLabel;

	[SerializeField]
	private LocaleText _confirmationLabel;

	[SerializeField]
	private LocaleText _continueButtonLabel;

	[SerializeField]
	private GameObject _entryGroup;

	[SerializeField]
	private GameObject _successGroup;

	private const int EMAIL_CHARACTER_LIMIT = 255;

	private EmailAddressValidator _emailValidator;

	public void Setup()
	{
		_successGroup.SetActive(false);
		AddListeners();
		ClearWarning();
		_emailValidator = new EmailAddressValidator();
	}

	private void AddListeners()
	{
		_continueButton.onClick.AddListener(OnContinuePressed);
		_cancelButton.onClick.AddListener(OnCancelPressed);
		_emailInput.characterLimit = 255;
		BackButtonManager.Instance.AddReceiver(OnCancelPressed);
	}

	private void OnContinuePressed()
	{
		string text = _emailInput.text;
		if (IsEmailValid(text)) {
			ClearWarning();
			_continueButton.interactable = false;
			_emailInput.interactable = false;
			FirebaseUtil.AuthController.SendPasswordReminder(text, delegate {
				OnPasswordReminderResponse(true);
			}, delegate(string errorMessage) {
				// The error message is ignored, and every failure leads to the same popup.
				OnPasswordReminderResponse(false);
			});
		} else {
			SetWarning("ui_save_invalid_email");
		}
	}

	private void OnPasswordReminderResponse(bool success)
	{
		if (success) {
			_entryGroup.SetActive(false);
			_confirmationLabel.RefreshLabel(new object[] { _emailInput.text });
			_successGroup.SetActive(true);
			_continueButtonLabel.SetKey("ui_button_ok");
			// Swapping the listener makes a second press close the view instead of sending another
			// reminder.
			_continueButton.onClick.RemoveListener(OnContinuePressed);
			_continueButton.onClick.AddListener(OnCancelPressed);
			_continueButton.interactable = true;
		} else {
			ErrorPopUpView errorPopUpView = UnityEngine.Object.Instantiate(Singleton<AssetBundleLibrary>.Instance.LoadErrorPopUpPrefab());
			// Parenting with worldPositionStays false keeps the popup's prefab layout, and the
			// popup is destroyed along with this view.
			errorPopUpView.transform.SetParent(base.transform, false);
			errorPopUpView.Setup("ui_save_generic_error_title", "ui_save_error_email_not_found", delegate {
				_continueButton.interactable = true;
				_emailInput.interactable = true;
			});
		}
	}

	private void OnCancelPressed()
	{
		BackButtonManager.Instance.RemoveReceiver(OnCancelPressed);
		UnityEngine.Object.Destroy(base.gameObject);
	}

	private bool IsEmailValid(string email)
	{
		return _emailValidator.IsValid(email);
	}

	private void SetWarning(string warningKey)
	{
		_warningLabel.text = LocalizationManager.GetText(warningKey);
	}

	private void ClearWarning()
	{
		_warningLabel.text = "";
	}
}

/*
 * Provides the shared email-and-password form. Setup stores the two callbacks, clears the warning,
 * wires the buttons and the back button, and enables input. Continue validates both fields and,
 * only when both pass, locks the form and passes the typed text to the entered callback; otherwise
 * it shows a localized warning. Subclasses override AddListeners, ToggleInteractable and the press
 * handlers to add fields or steps. Close must be called to remove the back-button receiver before
 * the object is destroyed.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class CredentialsView : MonoBehaviour
{
	[SerializeField]
	private InputField _emailInput;

	[SerializeField]
	protected InputField _passwordInput;

	[SerializeField]
	private Button _continueButton;

	[SerializeField]
	private Button _cancelButton;

	[SerializeField]
	private Text _warningText;

	[SerializeField]
	private GameObject _processingAnimation;

	private const int EMAIL_CHARACTER_LIMIT = 255;

	protected const int PASSWORD_CHARACTER_LIMIT = 20;

	protected const int PASSWORD_MINIMUM_LENGTH = 6;

	protected bool _emailValid;

	protected bool _passwordValid;

	/// <summary>
	/// Receives the email first and the password second, and is invoked only after the form has
	/// been locked.
	/// </summary>
	private System.Action<string, string> _onDetailsEntered;

	private Action _onCancelled;

	private EmailAddressValidator _emailValidator;

	public virtual void Setup(System.Action<string, string> onDetailsEntered, Action onCancelled)
	{
		_onDetailsEntered = onDetailsEntered;
		_onCancelled = onCancelled;
		_emailValidator = new EmailAddressValidator();
		ClearWarning();
		AddListeners();
		ToggleInteractable(true);
	}

	public void Close()
	{
		BackButtonManager.Instance.RemoveReceiver(OnCancelPressed);
		UnityEngine.Object.Destroy(base.gameObject);
	}

	protected virtual void AddListeners()
	{
		_continueButton.onClick.AddListener(OnContinuePressed);
		_cancelButton.onClick.AddListener(OnCancelPressed);
		_emailInput.characterLimit = 255;
		_passwordInput.characterLimit = 20;
		_passwordInput.inputType = InputField.InputType.Password;
		BackButtonManager.Instance.AddReceiver(OnCancelPressed);
	}

	public virtual void ToggleInteractable(bool enabled)
	{
		_continueButton.interactable = enabled;
		_cancelButton.interactable = enabled;
		_emailInput.interactable = enabled;
		_passwordInput.interactable = enabled;
		// The processing animation is visible exactly while the inputs are disabled, so it marks
		// an outstanding request.
		_processingAnimation.SetActive(!enabled);
	}

	protected virtual void OnContinuePressed()
	{
		ValidateEmail();
		ValidatePassword();
		if (_emailValid) {
			if (_passwordValid) {
				HandleDetailsEnteredSuccessfully();
			} else {
				// The 6 fills the minimum-length placeholder in the localized message.
				SetWarning("ui_save_invalid_password", 6);
			}
		} else {
			SetWarning("ui_save_invalid_email");
		}
	}

	protected virtual void OnCancelPressed()
	{
		// The back button is routed here too, so a locked form ignores cancel while a request is
		// in flight.
		if (_cancelButton.interactable){
			_onCancelled();
		}
	}

	protected void ValidateEmail()
	{
		_emailValid = _emailValidator.IsValid(_emailInput.text);
	}

	protected void ValidatePassword()
	{
		_passwordValid = (_passwordInput.text.Length >= 6);
	}

	protected void SetWarning(string warningKey, params object[] stringParams)
	{
		_warningText.text = string.Format(LocalizationManager.GetText(warningKey), stringParams);
	}

	protected void ClearWarning()
	{
		_warningText.text = "";
	}

	protected void HandleDetailsEnteredSuccessfully()
	{
		ClearWarning();
		ToggleInteractable(false);
		_onDetailsEntered(_emailInput.text, _passwordInput.text);
	}
}

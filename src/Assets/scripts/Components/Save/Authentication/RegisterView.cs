/*
 * Splits registration into two steps. The first Continue checks only the email and then switches
 * to a password step that has a confirmation field. The second Continue requires a password of at
 * least six characters that matches the confirmation before reporting the details. Cancel on the
 * password step clears both password fields and returns to the email step instead of cancelling.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class RegisterView : CredentialsView
{
	[SerializeField]
	private InputField _confirmPasswordInput;

	[SerializeField]
	private GameObject _emailGroup;

	[SerializeField]
	private GameObject _passwordGroup;

	private bool _passwordsMatch;

	public override void Setup(System.Action<string, string> onDetailsEntered, Action onCancelled)
	{
		// Resets the form to the email step; the current step is tracked only by which group is
		// active.
		ShowEmailEntryView();
		base.Setup(onDetailsEntered, onCancelled);
	}

	protected override void AddListeners()
	{
		base.AddListeners();
		_confirmPasswordInput.characterLimit = 20;
		_confirmPasswordInput.inputType = InputField.InputType.Password;
	}

	public override void ToggleInteractable(bool enabled)
	{
		base.ToggleInteractable(enabled);
		_confirmPasswordInput.interactable = enabled;
	}

	protected override void OnContinuePressed()
	{
		// An active email group means the first step, so validation here ignores the password
		// fields.
		if (_emailGroup.activeSelf) {
			ValidateEmail();
			if (_emailValid) {
				ShowPasswordEntryView();
			} else {
				SetWarning("ui_save_invalid_email");
			}
			return;
		}
		ValidatePassword();
		VerifyPassword();
		if (_passwordValid) {
			if (_passwordsMatch) {
				HandleDetailsEnteredSuccessfully();
			} else {
				SetWarning("ui_save_passwords_dont_match");
			}
		} else {
			SetWarning("ui_save_invalid_password", 6);
		}
	}

	private void ShowEmailEntryView()
	{
		ClearWarning();
		_emailGroup.SetActive(true);
		_passwordGroup.SetActive(false);
	}

	private void ShowPasswordEntryView()
	{
		ClearWarning();
		_emailGroup.SetActive(false);
		_passwordGroup.SetActive(true);
	}

	protected override void OnCancelPressed()
	{
		if (_emailGroup.activeSelf) {
			base.OnCancelPressed();
			return;
		}
		_passwordInput.text = "";
		_confirmPasswordInput.text = "";
		ShowEmailEntryView();
	}

	private void VerifyPassword()
	{
		_passwordsMatch = (_passwordInput.text == _confirmPasswordInput.text);
	}
}

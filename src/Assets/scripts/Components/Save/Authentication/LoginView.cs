/*
 * Extends the shared credentials form with a forgot-password button, which is enabled and disabled
 * together with the other inputs and opens a forgot-password view as a child.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoginView : CredentialsView
{
	[SerializeField]
	private Button _forgotPasswordButton;

	[SerializeField]
	private ForgotPasswordView _forgotPasswordPrefab;

	protected override void AddListeners()
	{
		base.AddListeners();
		_forgotPasswordButton.onClick.AddListener(OnForgotPasswordPressed);
	}

	public override void ToggleInteractable(bool enabled)
	{
		base.ToggleInteractable(enabled);
		_forgotPasswordButton.interactable = enabled;
	}

	private void OnForgotPasswordPressed()
	{
		ForgotPasswordView forgotPasswordView = Object.Instantiate(_forgotPasswordPrefab);
		forgotPasswordView.transform.SetParent(base.transform, false);
		forgotPasswordView.Setup();
	}
}

/*
 * Presents the legal consent step. The terms and privacy buttons open their URLs and leave the
 * view open, while cancel or back simply closes it. Accept closes the view before running the
 * accepted callback, so the view is already unregistered from the back button when that callback
 * runs.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class SaveLegalOptInView : MonoBehaviour
{
	[SerializeField]
	private Button _acceptButton;

	[SerializeField]
	private Button _cancelButton;

	[SerializeField]
	private Button _termsAndConditionsButton;

	[SerializeField]
	private Button _privacyPolicyButton;

	private Action _onAccepted;

	public void Setup(Action onAccepted)
	{
		_onAccepted = onAccepted;
		_acceptButton.onClick.AddListener(OnAcceptPressed);
		_cancelButton.onClick.AddListener(OnCancelPressed);
		_termsAndConditionsButton.onClick.AddListener(OnTermsAndConditionsPressed);
		_privacyPolicyButton.onClick.AddListener(OnPrivacyPolicyPressed);
		BackButtonManager.Instance.AddReceiver(OnCancelPressed);
	}

	public void Close()
	{
		BackButtonManager.Instance.RemoveReceiver(OnCancelPressed);
		UnityEngine.Object.Destroy(base.gameObject);
	}

	private void OnAcceptPressed()
	{
		Close();
		_onAccepted();
	}

	private void OnTermsAndConditionsPressed()
	{
		Application.OpenURL(UrlValues.TERMS_AND_CONDITIONS);
	}

	private void OnPrivacyPolicyPressed()
	{
		Application.OpenURL(UrlValues.PRIVACY_POLICY);
	}

	private void OnCancelPressed()
	{
		Close();
	}
}

/*
 * Shows a localized status message and an optional marketing opt-in toggle that starts unticked.
 * Finish or the back button saves the opt-in as "1" only if it is ticked, unregisters the back
 * button, destroys the screen and then runs the dismissal callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class SaveBackupConfirmationScreen : MonoBehaviour
{
	[SerializeField]
	private Button _finishButton;

	[SerializeField]
	private GameObject _marketingGroup;

	[SerializeField]
	private Text _statusMessage;

	[SerializeField]
	private Toggle _marketingOptInToggle;

	private Action _onDismissed;

	public void Setup(string messageKey, bool showMarketingGroup, Action onDismissed)
	{
		_onDismissed = onDismissed;
		_marketingGroup.SetActive(showMarketingGroup);
		_statusMessage.text = LocalizationManager.GetText(messageKey);
		_finishButton.onClick.AddListener(OnFinishPressed);
		_marketingOptInToggle.isOn = false;
		BackButtonManager.Instance.AddReceiver(OnFinishPressed);
	}

	private void OnFinishPressed()
	{
		if (_marketingOptInToggle.isOn) {
			PersistanceSystem.PersistData(PersistanceKey.MARKETING_OPT_IN, "1");
		}
		BackButtonManager.Instance.RemoveReceiver(OnFinishPressed);
		UnityEngine.Object.Destroy(base.gameObject);
		_onDismissed();
	}
}

/*
 * Shows a consent screen whose two buttons each hide the eyes object and then raise a parental
 * gate event. The read-more path logs an analytics event and passes the gate an action that opens
 * the privacy policy URL. The play path passes an action that, when run, removes the button
 * listeners, persists that the screen was seen, logs acceptance, invokes the callback given to
 * Setup and destroys this object. Setup must run first, since it stores that callback and wires
 * the buttons.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class GdprView : MonoBehaviour
{
	[SerializeField] private Button _playButton = null;
	[SerializeField] private Button _contactButton = null;

	[SerializeField] private GameObject _rafflesEyes = null;

	private Action _onAccepted = null;

	public void Setup(Action onAccepted)
	{
		_onAccepted = onAccepted;

		_playButton.onClick.AddListener(OnPlayPressed);
		_contactButton.onClick.AddListener(OnReadMorePressed);
	}

	private void OnReadMorePressed()
	{
		_rafflesEyes.gameObject.SetActive(false);
		Singleton<EventManager>.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.GDPRreadMore, new Dictionary<string, object>(), null));
		Singleton<EventManager>.Instance.TriggerEvent(new ParentalGateEvent(()=>{ Application.OpenURL(UrlValues.PRIVACY_POLICY); }, ()=>{}));		
	}

	private void OnPlayPressed()
	{
		_rafflesEyes.gameObject.SetActive(false);
		Singleton<EventManager>.Instance.TriggerEvent(new ParentalGateEvent(()=>{ OnGdprValidated(); }, ()=>{}));
	}

	private void OnGdprValidated()
	{
		RemoveListeners();
		PersistanceSystem.PersistData(PersistanceKey.GDPR_SEEN, true.ToString());
		Singleton<EventManager>.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.GDPRaccepted, new Dictionary<string, object>(), null));
		// The callback runs before Destroy, and Unity defers the actual destruction to the end of
		// the frame.
		_onAccepted();
		Destroy(this.gameObject);
	}

	private void RemoveListeners()
	{
		_playButton.onClick.RemoveAllListeners();
		_contactButton.onClick.RemoveAllListeners();
	}

}

/*
 * Shows a popup in one of two modes: a buy panel that displays the spoon price and sends the
 * player to a shop area, or a use panel that runs a caller's action. Each Show method switches
 * panels, stores the caller's callbacks and wires the buttons. Every exit clears all button
 * listeners and destroys the popup's game object, so each instance serves one display.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class GoldenSpoonPopup : MonoBehaviour
{
	/// <summary>
	/// Price shown on the buy panel; it stays at 5000 when the parsed spoon shop list is empty.
	/// </summary>
	private int _spoonsRoxValue = 5000;

	[Header("Get Spoons PopUp")]
	[SerializeField] private GameObject _getSpoonsPopUp;
	[SerializeField] private Button _closeButton;
	[SerializeField] private Text _spoonCost;
	[SerializeField] private Button _buySpoonButton;

	[Header("Use Spoons PopUp")]
	[SerializeField] private GameObject _useSpoonsPopUp;
	[SerializeField] private Button _cancelButton;
	[SerializeField] private Button _useButton;
	

	private Action _onPopUpCancel;
	private Action _onUsePressed;

	public void ShowBuySpoonsPopup(Action onPopUpCancel)
	{
		_getSpoonsPopUp.SetActive(true);
		_useSpoonsPopUp.SetActive(false);
		_onPopUpCancel = onPopUpCancel;
		_buySpoonButton.gameObject.SetActive(true);
		
		ParseAndGetSpoonsRoxValue();
		_spoonCost.text = _spoonsRoxValue.ToString();
		_closeButton.onClick.AddListener(OnCancelPressed);
		_buySpoonButton.onClick.AddListener(OpenShopSpoons);

		gameObject.SetActive(true);
		
		Singleton<EventManager>.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.SpoonPopUpSeen));
	}

	/// <summary>
	/// Takes the cost of the first spoon shop item; with no items the current value is kept.
	/// </summary>
	private void ParseAndGetSpoonsRoxValue()
	{
		var spoonItems = ShopItemParser.Parse(VersionID.spoons);
		if (spoonItems.shopItems.Length > 0)
		{
			_spoonsRoxValue = spoonItems.shopItems[0].cost;	
		}
	}

	private void OnCancelPressed()
	{
		// The cancel callback is optional; when it is null the popup just closes.
		if (_onPopUpCancel != null)
		{
			_onPopUpCancel();
		}
		OnClosePopUp();
	}

	private void OnClosePopUp()
	{
		RemoveAllListeners();
		Destroy(gameObject);
	}

	private void RemoveAllListeners()
	{
		_buySpoonButton.onClick.RemoveAllListeners();
		_closeButton.onClick.RemoveAllListeners();
		_cancelButton.onClick.RemoveAllListeners();
		_useButton.onClick.RemoveAllListeners();
	}

	/// <summary>
	/// Logs the buy analytic, loads the ShopGrossery area with a version and a shop ID as
	/// arguments, then destroys the popup.
	/// </summary>
	private void OpenShopSpoons()
	{
		Singleton<EventManager>.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.SpoonPopUpBuySpoon));
		const string version = "2";
		const string shopID = "MoshlingCollection";

		Singleton<EventManager>.Instance.TriggerEvent(new LoadPlayAreaEvent("ShopGrossery", new object[] {version, shopID}));
		OnClosePopUp();
	}

	public void ShowUseSpoonsPopup(Action onUsePressed, Action onPopUpCancel)
	{
		_getSpoonsPopUp.SetActive(false);
		_useSpoonsPopUp.SetActive(true);
		_onPopUpCancel = onPopUpCancel;
		_onUsePressed = onUsePressed;
		_cancelButton.onClick.AddListener(OnCancelPressed);
		// Listeners are cleared before the use callback runs, and the cancel callback is not
		// invoked on this path.
		_useButton.onClick.AddListener(() =>
		{
			RemoveAllListeners();
			_onUsePressed();
			OnClosePopUp();
		});
		
		gameObject.SetActive(true);
	}
}

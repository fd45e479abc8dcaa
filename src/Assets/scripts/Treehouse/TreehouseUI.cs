/*
 * Controls the treehouse overlay: a return-to-map button, a return-to-house button, a moshling
 * counter and the device back button. Setup stores whether this is a visit and which scene to
 * return to, wires both button listeners and registers the back-button receiver; Dispose undoes
 * all three. The view-mode methods choose which return button shows. The back button copies
 * whichever return button is active, trying the house button first.
 */
using UnityEngine;
using UnityEngine.UI;

public class TreehouseUI : MonoBehaviour
{
	[SerializeField] private GameObject _uiCanvas;
	[SerializeField] private AudioButton _returnToMapButton;
	[SerializeField] private AudioButton _returnToHouseButton;
	[SerializeField] private GameObject _moshlingCounter;
	[SerializeField] private Text _moshlingsCountLabel;

	private bool _isVisiting;
	private string _previousScene;

	public AudioButton ReturnToMapButton
	{
		get { return _returnToMapButton; }
	}

	public AudioButton ReturnToHouseButton
	{
		get { return _returnToHouseButton; }
	}

	
	public void Setup(MoshlingLibrary moshlingLibrary, bool isVisiting, string previousScene)
	{
		_isVisiting = isVisiting;
		_previousScene = previousScene;

		if (_isVisiting)
		{
			// When visiting, the map button takes the house button's sprite, and ReturnToMap goes
			// to MoshlingCollection instead of the Map.
			Sprite returnHomeSprite = _returnToHouseButton.gameObject.GetComponent<Image>().sprite;
			_returnToMapButton.gameObject.GetComponent<Image>().sprite = returnHomeSprite;
		}

		SetupReturnToHomeButton();
		SetupReturnToMapButton();
		SetupKeyboardBackButton();
	}

	private void SetMoshlingCounter(int amount = 0)
	{
		_moshlingsCountLabel.text = amount.ToString("0");
	}

	private void SetupReturnToHomeButton()
	{	
		_returnToHouseButton.onClick.AddListener(() => 
		{
			// With no previous scene the player exits the room within the treehouse; otherwise
			// that scene is loaded.
			if(string.IsNullOrEmpty(_previousScene)) 
			{
				Singleton<EventManager>.Instance.TriggerEvent(new ExitRoomEvent());
			}
			else 
			{
				Singleton<EventManager>.Instance.TriggerEvent(new LoadPlayAreaEvent(_previousScene));
			}
		});
	}

	private void SetupReturnToMapButton()
	{
		_returnToMapButton.onClick.AddListener(ReturnToMap);
	}

	private void ReturnToMap()
	{
		// The back-button receiver is removed before the scene load is requested.
		BackButtonManager.Instance.RemoveReceiver(OnKeyboardBackButtonPressed);

		if (!_isVisiting)
		{
			// The Map scene receives "Treehouse" as its data argument.
			object[] data = { "Treehouse" };
			Singleton<EventManager>.Instance.TriggerEvent(new LoadPlayAreaEvent("Map", data));
		}
		else
		{
			Singleton<EventManager>.Instance.TriggerEvent(new LoadPlayAreaEvent("MoshlingCollection"));
		}
	}

	private void SetupKeyboardBackButton()
	{
		BackButtonManager.Instance.AddReceiver(OnKeyboardBackButtonPressed);
	}

	private void OnKeyboardBackButtonPressed()
	{
		// isActiveAndEnabled skips hidden buttons, so if neither button is active the key does
		// nothing.
		if (_returnToHouseButton.isActiveAndEnabled)
		{
			if (string.IsNullOrEmpty(_previousScene))
			{
				Singleton<EventManager>.Instance.TriggerEvent(new ExitRoomEvent());
			}
			else
			{
				Singleton<EventManager>.Instance.TriggerEvent(new LoadPlayAreaEvent(_previousScene));
			}
		}
		else if (_returnToMapButton.isActiveAndEnabled)
		{
			ReturnToMap();
		}
	}
	
	public void ShowMoshlingCounter(bool value)
	{
		// While visiting, the counter is always hidden, whatever value is passed.
		if (!_isVisiting)
		{
			_moshlingCounter.SetActive(value);
		}
		else
		{
			_moshlingCounter.SetActive(false);
		}
	}

	public void ShowReturnToHouseButton(bool value)
	{
		_returnToHouseButton.gameObject.SetActive(value);
	}

	public void HideAllUI()
	{
		Debug.Log("[TreehouseUI] HideAllUI");
		_uiCanvas.SetActive(false);

		_returnToMapButton.gameObject.SetActive(false);
		_returnToHouseButton.gameObject.SetActive(false);
		// The house button's component is enabled again while its object is hidden, so it is
		// enabled the next time the object is shown.
		_returnToHouseButton.enabled = true;
	}

	public void SetUIForBluePrintView()
	{
		_uiCanvas.SetActive(true);

		_returnToMapButton.gameObject.SetActive(true);
		_returnToHouseButton.gameObject.SetActive(false);
	}

	public void SetUIForRoomView(bool showCurrencyCounter, bool showMoshlingCounter)
	{
		_uiCanvas.SetActive(true);

		_returnToMapButton.gameObject.SetActive(false);
		_returnToHouseButton.gameObject.SetActive(true);
		ShowMoshlingCounter(showMoshlingCounter);
	}

	public void Dispose()
	{
		 // RemoveAllListeners also clears the lambda added in SetupReturnToHomeButton, which has
		 // no reference that could be removed on its own.
		 _returnToMapButton.onClick.RemoveAllListeners();
		 _returnToHouseButton.onClick.RemoveAllListeners();

		BackButtonManager.Instance.RemoveReceiver(OnKeyboardBackButtonPressed);
	}
}

/*
 * Tracks whether a chest inventory panel is open, swapping the button sprite and sending a
 * ChangeMinimizeEvent whose flag is the opposite of the open state: opening sends false, closing
 * sends true.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChestInventoryButton : MonoBehaviour
{
	[SerializeField] private AudioButton _button;
	[SerializeField] private Image _buttonImage;
	[SerializeField] private Sprite _openSprite;
	[SerializeField] private Sprite _closeSprite;
	private bool _isOpen;

	public AudioButton Button
	{
		get { return _button; }
	}

	private void Awake()
	{
		_isOpen = false;
	}

	public void SetOpen()
	{
		_buttonImage.sprite = _openSprite;
		_isOpen = true;
		Singleton<EventManager>.Instance.TriggerEvent(new ChangeMinimizeEvent(false));
	}

	public void SetClose()
	{
		_buttonImage.sprite = _closeSprite;
		_isOpen = false;
		Singleton<EventManager>.Instance.TriggerEvent(new ChangeMinimizeEvent(true));
	}

	public void ToggleOpenClose()
	{
		// _isOpen starts false in Awake, so the first toggle opens.
		if (_isOpen)
		{
			SetClose();
		}
		else
		{
			SetOpen();
		}
	}
}

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A button of the moshling info pop-up (visit home, visit zoo, send a gift, remove a friend): shown or hidden, its
/// label set by localisation key, and not tappable while offline (the offline icon shown instead).
/// </summary>
public class FriendliesZooButton : MonoBehaviour
{
	public Button button;
	[SerializeField] private LocaleText _label;
	[SerializeField] private GameObject _offLineIcon;

	public void Show(bool show)
	{
		gameObject.SetActive(show);
	}

	public void SetOffLineMode(bool isOffline)
	{
		button.interactable = !isOffline;
		_offLineIcon.SetActive(isOffline);
	}

	public void SetKey(string localeKey)
	{
		_label.SetKey(localeKey);
	}
}

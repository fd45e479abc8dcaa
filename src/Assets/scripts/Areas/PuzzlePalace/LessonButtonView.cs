/*
 * Drives one puzzle entry on the menu. Setup fills in the localized title and the icon, chooses a
 * padlock, new-badge or plain state from the player's monstar level, and wires the play button to
 * report the puzzle type. ShowMultiplier must leave the multiplier group visible for
 * SetDailyChallengeComplete to switch the entry to its finished look.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class LessonButtonView : MonoBehaviour
{
	[SerializeField] private Image _icon;
	[SerializeField] private GameObject _multiplierGroup;
	[SerializeField] private Text _titleLabel;
	[SerializeField] private Text _multiplierLabel;
	[SerializeField] private Button _playButton;
	[SerializeField] private LocaleText _complete;
	[SerializeField] private LocaleText _comeBack;
	[SerializeField] private MonstarsLockIcon _monstarsLockIcon;
	[SerializeField] private Image _newBadge;
	/// <summary>
	/// A lock level of 0 means no lock and short-circuits before monstarModel is read. With lock
	/// level 3, player level 5 is unlocked, level 3 gets the new badge and level 2 shows a padlock
	/// labelled 3.
	/// </summary>
	public void Setup(string puzzleType, Action<string> onPressed, Sprite iconSprite, MonstarModel monstarModel, int monstarLockLevel = 0)
	{
		_titleLabel.text = LocalizationManager.GetText(string.Format("ui_puzzle_palace_puzzle_{0}", puzzleType.ToLower())).ToUpper();
		if (iconSprite != null)
		{
			_icon.sprite = iconSprite;
		}

		if (monstarLockLevel == 0 || monstarModel.monstarsLevel > monstarLockLevel)
		{
			ShowPadLock(false);
			ShowNewBadge(false);
		}
		else if (monstarModel.monstarsLevel == monstarLockLevel)
		{
			ShowPadLock(false);
			ShowNewBadge(true);
		}
		else //show as locked
		{
			ShowPadLock(true, monstarLockLevel);
			ShowNewBadge(false);
		}
		
		// Clearing first stops repeated Setup calls from stacking handlers that would fire
		// onPressed more than once.
		_playButton.onClick.RemoveAllListeners();
		_playButton.onClick.AddListener(() => onPressed.Invoke(puzzleType));
	}

	private void ShowNewBadge(bool value)
	{
		_newBadge.gameObject.SetActive(value);
	}

	private void ShowPadLock(bool value, int monstarLevel = -1)
	{
		if(monstarLevel != -1)
		{
			_monstarsLockIcon.Init(monstarLevel);
		}
		_monstarsLockIcon.gameObject.SetActive(value);
	}

	public void ShowMultiplier(int multiplier)
	{
		_multiplierGroup.gameObject.SetActive(true);
		_multiplierLabel.text = multiplier.ToString();
	}

	public void HideMultiplier()
	{
		_multiplierGroup.gameObject.SetActive(false);
	}

	public void ToggleShown(bool toggle)
	{
		_icon.enabled = toggle;
		_titleLabel.enabled = toggle;
		if (!toggle)
		{
			_playButton.onClick.RemoveAllListeners();
		}
	}

	/// <summary>
	/// Does nothing unless the multiplier group is active; otherwise it hides the play button and
	/// draws the icon at half alpha.
	/// </summary>
	public void SetDailyChallengeComplete()
	{
		if (_multiplierGroup.gameObject.activeSelf)
		{
			_complete.gameObject.SetActive(true);
			_comeBack.gameObject.SetActive(true);
			_playButton.gameObject.SetActive(false);
			_icon.color = new Color(1, 1, 1, 0.5f);
		}
		
	}
}

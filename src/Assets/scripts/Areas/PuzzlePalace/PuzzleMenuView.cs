using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The puzzle palace's menu: the daily challenge (with its rox multiplier, done once a day), the puzzle mix and a
/// button for each puzzle that could be loaded; buttons left over are shown empty.
/// </summary>
public class PuzzleMenuView : MonoBehaviour
{
	[SerializeField] private LessonButtonView _dailyChallengeButton;
	[SerializeField] private LessonButtonView _puzzleMixButton;
	[SerializeField] private LessonButtonView[] _lessonButtons;

	public void Setup(Action onDailyChallengePressed, Action<string> onPuzzlePressed, PuzzlesModel puzzlesModel, Dictionary<string, Sprite> icons, MonstarModel monstarModel)
	{
		_dailyChallengeButton.Setup(PuzzlesModel.DAILY_CHALLENGE_NAME, delegate { onDailyChallengePressed(); }, GetIcon(icons, PuzzlesModel.DAILY_CHALLENGE_NAME), monstarModel, PuzzlesModel.GetPuzzleMonstarsUnlockLevel(PuzzlesModel.DAILY_CHALLENGE_NAME));
		_dailyChallengeButton.ShowMultiplier(puzzlesModel.dailyChallengeMultiplier);
		if (IsDailyChallengeCompletedToday())
		{
			_dailyChallengeButton.SetDailyChallengeComplete();
		}

		_puzzleMixButton.Setup(PuzzlesModel.PUZZLE_MIX_NAME, onPuzzlePressed, GetIcon(icons, PuzzlesModel.PUZZLE_MIX_NAME), monstarModel, PuzzlesModel.GetPuzzleMonstarsUnlockLevel(PuzzlesModel.PUZZLE_MIX_NAME));
		_puzzleMixButton.HideMultiplier();

		for (int i = 0; i < _lessonButtons.Length; i++)
		{
			if (i < puzzlesModel.puzzles.Length)
			{
				string puzzle = puzzlesModel.puzzles[i];
				_lessonButtons[i].ToggleShown(true);
				_lessonButtons[i].Setup(puzzle, onPuzzlePressed, GetIcon(icons, puzzle), monstarModel, PuzzlesModel.GetPuzzleMonstarsUnlockLevel(puzzle));
				_lessonButtons[i].HideMultiplier();
			}
			else
			{
				_lessonButtons[i].ToggleShown(false);
			}
		}
	}

	public void Show()
	{
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

	Sprite GetIcon(Dictionary<string, Sprite> icons, string puzzle)
	{
		Sprite icon;
		icons.TryGetValue(puzzle, out icon);
		return icon;
	}

	// PuzzlePalaceController keeps the server date of the last daily challenge played
	bool IsDailyChallengeCompletedToday()
	{
		DateTime lastPlayed;
		return DateTime.TryParse(PersistanceSystem.GetValueFor(PersistanceKey.CompletedDailyChallenge), out lastPlayed)
			&& lastPlayed.Date == DateTimeController.ServerTime.Date;
	}
}

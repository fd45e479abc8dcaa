using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The end of a round: the score, the rox it earned, the puzzle's best score, and the way back to the menu or
/// to another go at the same puzzle.
/// </summary>
public class PuzzleResultsView : MonoBehaviour
{
	[SerializeField] private Text _scoreLabel;
	[SerializeField] private Text _roxLabel;
	[SerializeField] private Text _highScoreLabel;
	[SerializeField] private GameObject _newHighScoreGroup;
	[SerializeField] private Button _menuButton;
	[SerializeField] private Button _replayButton;

	public void Show(int score, int roxAmount, int highScore, bool isNewHighScore, bool canReplay, Action onMenuPressed, Action onReplayPressed)
	{
		_scoreLabel.text = score.ToString();
		_roxLabel.text = roxAmount.ToString();
		_highScoreLabel.text = highScore.ToString();
		_newHighScoreGroup.SetActive(isNewHighScore);

		_menuButton.onClick.RemoveAllListeners();
		_menuButton.onClick.AddListener(() => onMenuPressed());
		_replayButton.onClick.RemoveAllListeners();
		_replayButton.gameObject.SetActive(canReplay);
		if (canReplay)
		{
			_replayButton.onClick.AddListener(() => onReplayPressed());
		}
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		_menuButton.onClick.RemoveAllListeners();
		_replayButton.onClick.RemoveAllListeners();
		gameObject.SetActive(false);
	}
}

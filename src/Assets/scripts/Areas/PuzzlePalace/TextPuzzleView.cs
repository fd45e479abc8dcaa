using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Text questions (PuzzleRenderType.TEXT): shows the question's data, e.g. a number sequence "2, 4, 6, ?".
/// </summary>
public class TextPuzzleView : MonoBehaviour, IQuestionView
{
	[SerializeField] private Text _puzzleLabel;

	public void Show(PuzzleQuestion question)
	{
		_puzzleLabel.text = question.data;
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}
}

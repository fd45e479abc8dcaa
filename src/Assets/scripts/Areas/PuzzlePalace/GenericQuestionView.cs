using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Picture questions (PuzzleRenderType.IMAGE and any type without a view of its own): shows the question's
/// image, loaded by PuzzlePalaceLoadingView before the round.
/// </summary>
public class GenericQuestionView : MonoBehaviour, IQuestionView
{
	[SerializeField] private Image _questionImage;

	public void Show(PuzzleQuestion question)
	{
		_questionImage.sprite = question.sprite;
		_questionImage.enabled = question.sprite != null;
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		_questionImage.sprite = null;
		gameObject.SetActive(false);
	}
}

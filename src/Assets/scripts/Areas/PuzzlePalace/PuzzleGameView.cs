/*
 * Shows one question at a time with four answer buttons. DisplayNewQuestion shuffles the model's
 * answers in place, labels the buttons in that order and hands the model to the matching question
 * view. A click turns the button index back into the answer's id for the callback given to Show,
 * and PlayResultAnimation uses the same id-to-button lookup to mark right and wrong. Show must
 * come before any question, and Hide expects a question view to have been displayed.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class PuzzleGameView : MonoBehaviour
{
	public Text _questionNumberLabel;
	public Text _questionLabel;
	public Button[] _answerButtons;
	public Image _timerImage;
	public Image _resultImage;

	public GameObject _correctGroup;
	public GameObject _wrongGroup;

	public Sprite _normalButtonSprite;
	public Sprite _correctButtonSprite;
	public Sprite _wrongButtonSprite;

	[SerializeField] private ColouredWordsQuestionView _colouredWordsQuestionView;
	[SerializeField] private PathToCornerView _pathToCornerQuestionView;
	[SerializeField] private MathComboView _mathComboQuestionView;
	[SerializeField] private CountEyesView _countEyesQuestionView;
	[SerializeField] private AdjacentColorsView _adjacentColorsQuestionView;
	[SerializeField] private GenericQuestionView _genericQuestionView;
	[SerializeField] private TextPuzzleView _textQuestionView;
	[SerializeField] private HalloweenView _halloweenView;

	private Action<int> _onAnswerChosen;
	private PuzzleQuestion _model;
	private IQuestionView _currentQuestionView;

	/// <summary>
	/// Listeners are added on every call and only Hide removes them, so each Show should be paired
	/// with a Hide.
	/// </summary>
	public void Show(Action<int> onAnswerChosen)
	{
		_onAnswerChosen = onAnswerChosen;
		_answerButtons[0].onClick.AddListener(delegate { OnAnswerChosen(0); });
		_answerButtons[1].onClick.AddListener(delegate { OnAnswerChosen(1); });
		_answerButtons[2].onClick.AddListener(delegate { OnAnswerChosen(2); });
		_answerButtons[3].onClick.AddListener(delegate { OnAnswerChosen(3); });
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		_answerButtons[0].onClick.RemoveAllListeners();
		_answerButtons[1].onClick.RemoveAllListeners();
		_answerButtons[2].onClick.RemoveAllListeners();
		_answerButtons[3].onClick.RemoveAllListeners();
		gameObject.SetActive(false);

		_currentQuestionView.Hide();
		_currentQuestionView = null;
	}

	public void DisplayNewQuestion(int questionNumber, PuzzleQuestion model)
	{
		_model = model;

		_resultImage.gameObject.SetActive(false);
		_correctGroup.SetActive(false);
		_wrongGroup.SetActive(false);

		if (_currentQuestionView != null)
		{
			_currentQuestionView.Hide();
		}
		DisplayPuzzleQuestionView(model);
		// Pads single digits, so 7 becomes "07" while 12 stays "12".
		_questionNumberLabel.text = questionNumber < 10 ? $"0{questionNumber}" : questionNumber.ToString();
		_questionLabel.text = model.question;

		// Shuffling changes model.answers itself, so from here answers[i] belongs to button i. The
		// loop reads four entries, so the model needs at least four answers.
		RandomizeAnswers(model.answers);
		for (int i = 0; i < 4; i++)
		{
			_answerButtons[i].image.sprite = _normalButtonSprite;
			_answerButtons[i].GetComponentInChildren<Text>().text = model.answers[i].answer;
		}
		ToggleButtons(true);
	}

	/// <summary>
	/// Any render type without its own view falls back to the generic question view.
	/// </summary>
	void DisplayPuzzleQuestionView(PuzzleQuestion questionModel)
	{
		switch (questionModel.renderType)
		{
			case PuzzleRenderType.COLOURED_WORDS:
				_currentQuestionView = _colouredWordsQuestionView;
				break;
			case PuzzleRenderType.PATH_TO_CORNER:
				_currentQuestionView = _pathToCornerQuestionView;
				break;
			case PuzzleRenderType.MATH_COMBO:
				_currentQuestionView = _mathComboQuestionView;
				break;
			case PuzzleRenderType.COUNT_EYES:
				_currentQuestionView = _countEyesQuestionView;
				break;
			case PuzzleRenderType.ADJACENT_COLORS:
				_currentQuestionView = _adjacentColorsQuestionView;
				break;
			case PuzzleRenderType.TEXT:
				_currentQuestionView = _textQuestionView;
				break;
			case PuzzleRenderType.HALLOWEEN:
				_currentQuestionView = _halloweenView;
				break;
			default:
				_currentQuestionView = _genericQuestionView;
				break;
		}
		_currentQuestionView.Show(questionModel);
	}

	public void UpdateTimer(float timeRemaining)
	{
		// Expects a fraction: the controller passes remaining over total time, so 30 of 60 seconds
		// fills half the image.
		_timerImage.fillAmount = timeRemaining;
	}

	/// <summary>
	/// Grows the result image over 0.2 seconds, then colours the correct button, and the chosen one
	/// as well if it was wrong. It holds for 0.6 seconds and restores the normal sprites before
	/// calling back. The buttons stay disabled the whole time; only the next DisplayNewQuestion
	/// turns them back on.
	/// </summary>
	public void PlayResultAnimation(int chosenID, int correctID, Action onAnimationComplete)
	{
		_resultImage.transform.localScale = Vector2.zero;
		_resultImage.gameObject.SetActive(true);
		Sequence sequence = DOTween.Sequence();
		sequence.Append(_resultImage.transform.DOScale(Vector2.one, 0.2f));
		sequence.AppendCallback(delegate {
			if (chosenID == correctID)
			{
				_correctGroup.SetActive(true);
			}
			else
			{
				_wrongGroup.SetActive(true);
				GetButtonFromAnswerID(chosenID).image.sprite = _wrongButtonSprite;
			}
			GetButtonFromAnswerID(correctID).image.sprite = _correctButtonSprite;
		});
		sequence.AppendInterval(0.6f);
		sequence.OnComplete(delegate {
			GetButtonFromAnswerID(correctID).image.sprite = _normalButtonSprite;
			GetButtonFromAnswerID(chosenID).image.sprite = _normalButtonSprite;
			onAnimationComplete();
		});
		sequence.Play();
	}

	/// <summary>
	/// The answers were shuffled, so the button is found by searching for the answer id rather than
	/// by using the id as an index.
	/// </summary>
	Button GetButtonFromAnswerID(int answerID)
	{
		for (int i = 0; i < _model.answers.Length; i++)
		{
			if (_model.answers[i].id == answerID)
			{
				return _answerButtons[i];
			}
		}
		throw new UnityException("Could not find a button mapped to this answer ID!");
	}

	/// <summary>
	/// id is the button index. Disabling all buttons first blocks a second answer before the result
	/// animation runs.
	/// </summary>
	void OnAnswerChosen(int id)
	{
		ToggleButtons(false);
		_answerButtons[id].image.sprite = _normalButtonSprite;
		_onAnswerChosen(_model.answers[id].id);
	}

	/// <summary>
	/// Fisher–Yates shuffle in place: walking down from the last index, each slot swaps with a
	/// random slot from 0 to i, because the integer Random.Range excludes its maximum.
	/// </summary>
	void RandomizeAnswers(PuzzleAnswer[] arr)
	{
		for (int i = arr.Length - 1; i > 0; i--)
		{
			int r = UnityEngine.Random.Range(0, i + 1);
			var tmp = arr[i];
			arr[i] = arr[r];
			arr[r] = tmp;
		}
	}

	void ToggleButtons(bool toggle)
	{
		_answerButtons[0].interactable = toggle;
		_answerButtons[1].interactable = toggle;
		_answerButtons[2].interactable = toggle;
		_answerButtons[3].interactable = toggle;
	}
}

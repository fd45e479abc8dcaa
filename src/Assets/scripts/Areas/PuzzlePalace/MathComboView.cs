using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Math combo questions (PuzzleRenderType.MATH_COMBO): sums of symbols standing for numbers, the last one to complete.
/// The question's data lists the sums, symbols being letters (A is the first symbol sprite): "A+A=6,A+B=9,BxA=?".
/// </summary>
public class MathComboView : MonoBehaviour, IQuestionView
{
	private const char SUM_SEPARATOR = ',';
	private const char EQUALS = '=';

	[SerializeField] private GameObject[] _rows;
	[SerializeField] private Image[] _leftSymbols;
	[SerializeField] private Text[] _operatorLabels;
	[SerializeField] private Image[] _rightSymbols;
	[SerializeField] private Text[] _resultLabels;
	[SerializeField] private Sprite[] _symbolSprites;

	public void Show(PuzzleQuestion question)
	{
		string[] sums = question.data.Split(SUM_SEPARATOR);
		for (int i = 0; i < _rows.Length; i++)
		{
			bool used = i < sums.Length;
			_rows[i].SetActive(used);
			if (used)
			{
				SetupRow(i, sums[i].Trim());
			}
		}
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

	// A sum is written "<symbol><operator><symbol>=<result>"
	void SetupRow(int row, string sum)
	{
		_leftSymbols[row].sprite = GetSymbolSprite(sum[0]);
		_operatorLabels[row].text = sum[1].ToString();
		_rightSymbols[row].sprite = GetSymbolSprite(sum[2]);
		_resultLabels[row].text = sum.Substring(sum.IndexOf(EQUALS) + 1);
	}

	Sprite GetSymbolSprite(char symbol)
	{
		return _symbolSprites[char.ToUpper(symbol) - 'A'];
	}
}

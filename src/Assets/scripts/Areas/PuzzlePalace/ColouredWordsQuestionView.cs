/*
 * Show splits the data into word:ink pairs, fills one label per pair, hides the labels it does not
 * need and then activates the view; each ink is looked up by name in the parallel arrays
 * _colourNames and _colours.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Coloured words questions (PuzzleRenderType.COLOURED_WORDS): colour names written in other colours.
/// The question's data lists the words with their ink: "RED:blue,GREEN:green,BLUE:yellow".
/// </summary>
public class ColouredWordsQuestionView : MonoBehaviour, IQuestionView
{
	private const char WORD_SEPARATOR = ',';
	private const char INK_SEPARATOR = ':';

	[SerializeField] private Text[] _wordLabels;
	[SerializeField] private string[] _colourNames;
	[SerializeField] private Color[] _colours;

	public void Show(PuzzleQuestion question)
	{
		string[] words = question.data.Split(WORD_SEPARATOR);
		for (int i = 0; i < _wordLabels.Length; i++)
		{
			// Pairs beyond the label count are ignored, and labels beyond the pair count are
			// hidden.
			bool used = i < words.Length;
			_wordLabels[i].gameObject.SetActive(used);
			if (used)
			{
				string[] wordAndInk = words[i].Split(INK_SEPARATOR);
				_wordLabels[i].text = wordAndInk[0].Trim();
				// A pair with no ':' throws here, because wordAndInk then has one entry.
				_wordLabels[i].color = GetColour(wordAndInk[1].Trim());
			}
		}
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

	Color GetColour(string colourName)
	{
		// The ink is lowered before the lookup, so "Blue" matches a stored "blue", but a stored
		// "Blue" never matches.
		int index = System.Array.IndexOf(_colourNames, colourName.ToLower());
		if (index < 0)
		{
			Debug.LogErrorFormat("[ColouredWordsQuestionView] Unknown colour {0}", colourName);
			return Color.white;
		}
		return _colours[index];
	}
}

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Adjacent colours questions (PuzzleRenderType.ADJACENT_COLORS): a grid of coloured squares.
/// The question's data gives the grid's rows of colour keys separated by '/': "RGB/YRB/GGR".
/// </summary>
public class AdjacentColorsView : MonoBehaviour, IQuestionView
{
	private const char ROW_SEPARATOR = '/';

	[SerializeField] private Image[] _cells;
	[SerializeField] private int _columns;
	[SerializeField] private string _colourKeys;
	[SerializeField] private Color[] _colours;

	public void Show(PuzzleQuestion question)
	{
		string[] rows = question.data.Split(ROW_SEPARATOR);
		for (int i = 0; i < _cells.Length; i++)
		{
			int row = i / _columns;
			int column = i % _columns;
			bool used = row < rows.Length && column < rows[row].Length;
			// Cells outside a smaller grid keep their place, unseen
			_cells[i].enabled = used;
			if (used)
			{
				_cells[i].color = GetColour(rows[row][column]);
			}
		}
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

	Color GetColour(char colourKey)
	{
		int index = _colourKeys.IndexOf(colourKey);
		if (index < 0)
		{
			Debug.LogErrorFormat("[AdjacentColorsView] Unknown colour {0}", colourKey);
			return Color.white;
		}
		return _colours[index];
	}
}

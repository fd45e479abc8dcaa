using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Path to corner questions (PuzzleRenderType.PATH_TO_CORNER): a grid of arrows and a star on the start cell;
/// following the arrows from the star leads to one of the grid's corners.
/// The question's data is "column,row;ROWS", rows of arrows (R, L, U, D) separated by '/': "1,2;RRDL/URDD/LLUR/DRUL".
/// </summary>
public class PathToCornerView : MonoBehaviour, IQuestionView
{
	private const char START_SEPARATOR = ';';
	private const char ROW_SEPARATOR = '/';

	[SerializeField] private Image[] _cells;
	[SerializeField] private int _columns;
	[SerializeField] private RectTransform _startMarker;

	public void Show(PuzzleQuestion question)
	{
		string[] startAndGrid = question.data.Split(START_SEPARATOR);
		string[] start = startAndGrid[0].Split(',');
		string[] rows = startAndGrid[1].Split(ROW_SEPARATOR);

		for (int i = 0; i < _cells.Length; i++)
		{
			int row = i / _columns;
			int column = i % _columns;
			bool used = row < rows.Length && column < rows[row].Length;
			// Cells outside a smaller grid keep their place, unseen
			_cells[i].enabled = used;
			if (used)
			{
				_cells[i].rectTransform.localEulerAngles = new Vector3(0f, 0f, GetArrowAngle(rows[row][column]));
			}
		}

		Image startCell = _cells[int.Parse(start[1]) * _columns + int.Parse(start[0])];
		_startMarker.SetParent(startCell.transform, false);
		_startMarker.anchoredPosition = Vector2.zero;
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

	// The arrow art points right
	float GetArrowAngle(char arrow)
	{
		switch (arrow)
		{
			case 'U': return 90f;
			case 'L': return 180f;
			case 'D': return 270f;
			default: return 0f;
		}
	}
}

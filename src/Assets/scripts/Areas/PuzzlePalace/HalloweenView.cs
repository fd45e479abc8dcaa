using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Halloween questions (PuzzleRenderType.HALLOWEEN): a grid of spooky things to count.
/// The question's data gives the grid's rows of thing keys separated by '/', '.' for an empty cell: "PB./GSP/..B".
/// </summary>
public class HalloweenView : MonoBehaviour, IQuestionView
{
	private const char ROW_SEPARATOR = '/';
	private const char EMPTY_CELL = '.';

	[SerializeField] private Image[] _cells;
	[SerializeField] private int _columns;
	[SerializeField] private string _thingKeys;
	[SerializeField] private Sprite[] _thingSprites;

	public void Show(PuzzleQuestion question)
	{
		string[] rows = question.data.Split(ROW_SEPARATOR);
		for (int i = 0; i < _cells.Length; i++)
		{
			int row = i / _columns;
			int column = i % _columns;
			char key = row < rows.Length && column < rows[row].Length ? rows[row][column] : EMPTY_CELL;
			int thing = _thingKeys.IndexOf(key);
			if (thing < 0 && key != EMPTY_CELL)
			{
				Debug.LogErrorFormat("[HalloweenView] Unknown thing {0}", key);
			}
			// Empty cells keep their place in the grid
			_cells[i].enabled = thing >= 0;
			if (thing >= 0)
			{
				_cells[i].sprite = _thingSprites[thing];
			}
		}
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}
}

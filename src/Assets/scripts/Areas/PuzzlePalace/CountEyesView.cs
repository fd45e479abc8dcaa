using UnityEngine;

/// <summary>
/// Count the eyes questions (PuzzleRenderType.COUNT_EYES): monsters showing some of their eyes.
/// The question's data gives the eyes of each monster shown: "3,1,4". A monster's children are its eyes.
/// </summary>
public class CountEyesView : MonoBehaviour, IQuestionView
{
	private const char MONSTER_SEPARATOR = ',';

	[SerializeField] private Transform[] _monsters;

	public void Show(PuzzleQuestion question)
	{
		string[] eyes = question.data.Split(MONSTER_SEPARATOR);
		for (int i = 0; i < _monsters.Length; i++)
		{
			bool used = i < eyes.Length;
			_monsters[i].gameObject.SetActive(used);
			if (used)
			{
				ShowEyes(_monsters[i], int.Parse(eyes[i]));
			}
		}
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

	void ShowEyes(Transform monster, int eyeCount)
	{
		if (eyeCount > monster.childCount)
		{
			Debug.LogErrorFormat("[CountEyesView] {0} has only {1} eyes, {2} asked", monster.name, monster.childCount, eyeCount);
		}
		for (int i = 0; i < monster.childCount; i++)
		{
			monster.GetChild(i).gameObject.SetActive(i < eyeCount);
		}
	}
}

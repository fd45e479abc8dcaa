using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The moshling info pop-up's monstar rating, shown for the player's own moshling: the player's monstar level,
/// points and the star of the level's type.
/// </summary>
public class InfoPopupMonstarsStat : MonoBehaviour
{
	[SerializeField] private MonstarsSpritesModel _monstarsSpritesModel;
	[SerializeField] private Image _starIcon;
	[SerializeField] private TextMeshProUGUI _levelLabel;
	[SerializeField] private TextMeshProUGUI _pointsLabel;

	public void Setup(MonstarModel monstarModel)
	{
		_levelLabel.text = monstarModel.monstarsLevel.ToString();
		_pointsLabel.text = monstarModel.monstars.ToString();

		for (int i = 0; i < _monstarsSpritesModel.monstarsSpritesData.Length; i++)
		{
			if (_monstarsSpritesModel.monstarsSpritesData[i].monstarLevelType == monstarModel.monstarsLevelType)
			{
				_starIcon.sprite = _monstarsSpritesModel.monstarsSpritesData[i].starIcon;
			}
		}
	}

	public void Show(bool show)
	{
		gameObject.SetActive(show);
	}
}

/*
 * Shows the player's monstars level and the star icon for its level type, and can hide or show
 * both together.
 */
#define LOGS_ENABLED
using UnityEngine;
using UnityEngine.UI;

public class MonstarsHallView : MonoBehaviour {
  [SerializeField] private MonstarsSpritesModel _monstarsSpritesModel;
  [SerializeField] private Image _startImage;
  [SerializeField] private Text _levelLabel;

  public void Setup(MonstarModel monstarModel) {
    _startImage.sprite = GetMonstarsSpritesData(monstarModel.monstarsLevelType).starIcon;
    _levelLabel.text = monstarModel.monstarsLevel.ToString();
  }

  public void ShowStarLevel(bool value) {
    _startImage.gameObject.SetActive(value);
    _levelLabel.gameObject.SetActive(value);
  }

  /// <summary>
  /// Linear search over the sprite table; a level type with no match falls back to the first entry,
  /// so the table must not be empty.
  /// </summary>
  private MonstarsSpritesData GetMonstarsSpritesData(MonstarLevelType monstarLevelType) {
    for (int i = 0; i < _monstarsSpritesModel.monstarsSpritesData.Length; ++i) {
      if (_monstarsSpritesModel.monstarsSpritesData[i].monstarLevelType == monstarLevelType) {
        return _monstarsSpritesModel.monstarsSpritesData[i];
      }
    }
    return _monstarsSpritesModel.monstarsSpritesData[0];
  }

}

using UnityEngine;

/// <summary>
/// An arcade game of ArcadeGamesModel: the scene it loads ("FlickNMix", "PuzzlePalace"...), the localisation key of
/// its name and its icon.
/// </summary>
[System.Serializable]
public class ArcadeGameInfo
{
    public string sceneToLoad;
    public string nameLocaleKey;
    public Sprite iconSprite;
}

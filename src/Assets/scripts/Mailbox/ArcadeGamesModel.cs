using UnityEngine;

/// <summary>
/// The arcade's games, kept in the shared_arcade_icons bundle: each game's scene, the localisation key of its name
/// and its icon.
/// </summary>
[CreateAssetMenu(fileName = "ArcadeGamesModel", menuName = "ArcadeGamesModel", order = 1)]
public class ArcadeGamesModel : ScriptableObject
{
    public ArcadeGameInfo[] arcadeGames = new ArcadeGameInfo[0];
}

using UnityEngine;

/// <summary>
/// Brings an existing player's save up to the installed version of the game. The version the save was last
/// played with is PersistanceKey.APP_VERSION ("0" when the save predates it or the game is new).
/// </summary>
public class UpgradeController
{
    private static string _previousVersion;
    private static bool _isUpgrade;

    /// <summary>
    /// An upgrade is an existing player (intro played) whose save was last played with another version.
    /// </summary>
    public static void CheckUpgradable()
    {
        _previousVersion = PersistanceSystem.GetValueFor(PersistanceKey.APP_VERSION);
        bool isExistingPlayer = PersistanceSystem.GetValueFor(PersistanceKey.INTRO_VIEWED) == "true";
        _isUpgrade = isExistingPlayer && _previousVersion != Application.version;
        Debug.LogFormat("[UpgradeController] CheckUpgradable from {0} to {1} : {2}", _previousVersion, Application.version, _isUpgrade);
    }

    /// <summary>
    /// Players who played a version with membership are told once, when the game starts, that it was removed.
    /// </summary>
    public static void HandleUpgradesBeforeGameModel()
    {
        if (!_isUpgrade)
        {
            return;
        }

        if (!bool.Parse(PersistanceSystem.GetValueFor(PersistanceKey.HAS_SEEN_MEMBERSHIP_REMOVAL_POPUP)))
        {
            Debug.Log("[UpgradeController] Membership removal popup to show");
            PersistanceSystem.PersistData(PersistanceKey.MEMBERSHIP_REMOVAL_POPUP, _previousVersion);
            PersistanceSystem.PersistData(PersistanceKey.HAS_SEEN_MEMBERSHIP_REMOVAL_POPUP, "true");
        }
    }

    /// <summary>
    /// Records the version the save is now played with.
    /// </summary>
    public static void HandleUpgradesAfterGameModel(GameModel gameModel)
    {
        PersistanceSystem.PersistData(PersistanceKey.APP_VERSION, Application.version);
    }
}

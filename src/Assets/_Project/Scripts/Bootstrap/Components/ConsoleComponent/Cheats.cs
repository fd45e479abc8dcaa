using UnityEngine;

/// <summary>
/// The developers' console: on for development builds, where the game's logs are shown again
/// (the bootstrap turns them off for players).
/// </summary>
public class Cheats
{
    public static void Initialise()
    {
        Debug.unityLogger.logEnabled = Debug.isDebugBuild;
        Debug.Log("[Cheats] Console " + (Debug.isDebugBuild ? "enabled" : "disabled"));
    }
}

using UnityEngine;

/// <summary>
/// A scene's entry point that the Game scene's PlayAreaController sets up with the game model (LoadArea). Every play
/// area and every minigame is one (AbstractPlayAreaInterface); only a minigame run outside the game is started by
/// LoadGame instead.
/// </summary>
public abstract class AbstractEnvironmentInterface : MonoBehaviour
{
}

/*
 * Defines three event payloads sent through the event manager. An egg award carries either a fixed
 * content ID or a random flag, a minigame load carries the scene, moshling and return location,
 * and a play-area load carries the scene and optional parameters. Each reports its runtime type
 * name through GetName.
 */
using UnityEngine;
using UnityEngine.UI;

public class AwardEggEvent: IEvent
{
	public readonly int contentID;
	public readonly bool isRandom;

	public AwardEggEvent(int contentID)
	{
		this.contentID = contentID;
		this.isRandom = false;
	}

	/// <summary>
	/// contentID keeps its default of 0 here, so consumers must check isRandom before reading it.
	/// </summary>
	public AwardEggEvent()
	{
		this.isRandom = true;
	}

	public string GetName()
	{
		return this.GetType().ToString();
	}
}

public class LoadMinigameEvent : IEvent
{
  public readonly string sceneName;
  public readonly string returnLocation;
  public readonly object moshling;
  
  public LoadMinigameEvent(string sceneName, object moshling, string returnLocation)
  {
    this.sceneName = sceneName;
    this.moshling = moshling;
    this.returnLocation = returnLocation;
  }

  public string GetName()
  {
    return this.GetType().ToString();
  }
}

public class LoadPlayAreaEvent : IEvent
{
  public readonly string sceneName;
  public readonly object[] sceneParams;

  /// <summary>
  /// sceneParams stays null when omitted, and it is forwarded to the play area controller
  /// unchanged.
  /// </summary>
  public LoadPlayAreaEvent(string sceneName, object[] sceneParams = null)
  {
    this.sceneName = sceneName;
    this.sceneParams = sceneParams;
  }
  
  public string GetName()
  {
    return this.GetType().ToString();
  }
}

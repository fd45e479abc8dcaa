/// <summary>
/// Turns navigation events into play area controller calls and sends analytics view events on each
/// move. A LoadPlayAreaEvent goes to LoadPlayArea, and any other event is passed on as a
/// LoadMinigameEvent to LoadMinigame. Before either call, the listener sends a view event for the
/// location it last recorded (if any) and one for the new scene, then records the new scene.
/// </summary>
public class PlayAreaEventListener : IEventListener
{
   private PlayAreaController _playAreaManager;
   private string _previousLocation = null;
   
   public PlayAreaEventListener(PlayAreaController playAreaManager)
   {
      _playAreaManager = playAreaManager;
   }
   
   public bool HandleEvent(IEvent evt)
   {
      if (evt is LoadPlayAreaEvent)
      { 
        HandleLoadPlayAreaEvent(evt as LoadPlayAreaEvent);
      }
      else
      {
        HandleLoadMinigameEvent(evt as LoadMinigameEvent);
      }
         
      // The event is reported as handled whatever its type.
      return true;
   }

   private void HandleLoadPlayAreaEvent(LoadPlayAreaEvent evt)
   {
     SendNavigationAnalytics(evt.sceneName);
     _playAreaManager.LoadPlayArea(evt.sceneName, evt.sceneParams);
   }

   private void HandleLoadMinigameEvent(LoadMinigameEvent evt)
   {
     SendNavigationAnalytics(evt.sceneName);
     _playAreaManager.LoadMinigame(evt.sceneName, new MinigameLoadRequest(evt.moshling, evt.returnLocation));
   }

   private void SendNavigationAnalytics(string sceneName)
   {
     // This is skipped on the first navigation, when no location has been recorded. After that the
     // old location is sent with false and the new scene with true.
     if (!string.IsNullOrEmpty(_previousLocation))
     {
       Singleton<EventManager>.Instance.TriggerEvent(new AnalyticViewEvent(_previousLocation, false));
     }

     Singleton<EventManager>.Instance.TriggerEvent(new AnalyticViewEvent(sceneName, true));
     _previousLocation = sceneName;
   }
}

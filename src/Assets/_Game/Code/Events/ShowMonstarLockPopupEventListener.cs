/*
 * Shows the monstar locked pop-up by cloning its prefab from the scenes bundle under the pop-up
 * canvas, then setting it up with the monstar model and the event's lock level.
 */
using UnityEngine;

public class ShowMonstarLockPopupEventListener : IEventListener
{
    UnityEngine.Canvas _popUpCanvas;
    private MonstarModel _monstarModel;

    public ShowMonstarLockPopupEventListener(Canvas popUpCanvas, MonstarModel monstarModel)
    {
        _popUpCanvas = popUpCanvas;
        _monstarModel = monstarModel;
    }

    public bool HandleEvent(IEvent evt)
    {
        ShowMonstarLockPopupEvent showMonstarLockPopupEvent = evt as ShowMonstarLockPopupEvent;
        // The location is only logged here; the pop-up itself receives just the lock level.
        Debug.Log("[ShowMonstarLockPopupEventListener] HandleEvent" + showMonstarLockPopupEvent.location);
        var go = Singleton<AssetBundleLibrary>.Instance.LoadGameObject(AssetBundleType.SCENES, "shared_monstarrating", "MonstarLockedPopUp");
        
        GameObject.Instantiate(
            go.GetComponent<MonstarLockedPopUp>(),
            _popUpCanvas.transform
        ).Setup(_monstarModel, showMonstarLockPopupEvent.lockLevel);

        return true;
    }
}

/*
 * Shows the parental gate pop-up by cloning its prefab from the scenes bundle under a fixed-ratio
 * canvas, then handing it the event's success and dismissed callbacks.
 */
using UnityEngine;

public class ParentalGateEventListener : IEventListener
{
    private Canvas _canvasConstantRatio;

    public ParentalGateEventListener(Canvas canvasConstantRatio)
    {
        _canvasConstantRatio = canvasConstantRatio;
    }

    public bool HandleEvent(IEvent evt)
    {
        ParentalGateEvent parentalGateEvent = evt as ParentalGateEvent;

        var go = Singleton<AssetBundleLibrary>.Instance.LoadGameObject(AssetBundleType.SCENES, "shared_base", "ParentalGuidancePopUp");
        var prefab = go.GetComponent<ParentalGateView>();
        
        // The canvas is pointed at the current main camera before each pop-up is cloned under it.
        _canvasConstantRatio.worldCamera = Camera.main;
        GameObject.Instantiate(
            prefab,
            _canvasConstantRatio.transform
        ).Setup(parentalGateEvent.onSuccess, parentalGateEvent.onDismissed);

        return true;
    }
}

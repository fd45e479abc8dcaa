/*
 * Sends the player back to the map from either the back button or an on-screen button, registering
 * both in Start.
 */
using UnityEngine;
using UnityEngine.UI;

public class ReturnToMapView : MonoBehaviour
{
    [SerializeField] Button _mapButton;

    void Start()
    {
        SetupNavigationListeners();
    }

    void SetupNavigationListeners()
    {
        BackButtonManager.Instance.AddReceiver(ReturnToMap);
        _mapButton.onClick.AddListener(ReturnToMap);
    }

    void ReturnToMap()
    {
        // Unregistering stops a second back press from loading the map again; the button listener
        // stays.
        BackButtonManager.Instance.RemoveReceiver(ReturnToMap);
        Singleton<EventManager>.Instance.TriggerEvent(new LoadPlayAreaEvent("Map"));
    }
}

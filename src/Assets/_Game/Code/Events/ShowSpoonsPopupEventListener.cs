/*
 * Chooses one of three outcomes for a spoons request: the use pop-up, the buy pop-up, or a
 * locked-spoons tutorial when buying is not yet available.
 */
using UnityEngine;

public class ShowSpoonsPopupEventListener : IEventListener
{
    private Canvas _popUpCanvas;
    private GameModel _gameModel;

    public ShowSpoonsPopupEventListener(Canvas popUpCanvas, GameModel gameModel)
    {
        _popUpCanvas = popUpCanvas;
        _gameModel = gameModel;
    }

    public bool HandleEvent(IEvent evt)
    {
        ShowSpoonsPopupEvent spoonsPopupEvent = evt as ShowSpoonsPopupEvent;

        var go = Singleton<AssetBundleLibrary>.Instance.LoadGameObject(AssetBundleType.SCENES, "shared_miscellaneous", "GoldenSpoonsPopUp");
        var prefab = go.GetComponent<GoldenSpoonPopup>();
        
        if (spoonsPopupEvent.useSpoon)
        {
            GameObject.Instantiate(
                prefab,
                _popUpCanvas.transform
            ).ShowUseSpoonsPopup(spoonsPopupEvent.onUsePressed, spoonsPopupEvent.onClosedPressed);
        }
        else if(_gameModel.MoshlingLibrary.GetSuperMoshlingsUnlocked() > 0)
        {
            GameObject.Instantiate(
                prefab,
                _popUpCanvas.transform
            ).ShowBuySpoonsPopup(spoonsPopupEvent.onClosedPressed);
        }
        else
        {
            Debug.Log("[ShowSpoonsPopupEventListener] spoonsLocked");
            // Instead of a pop-up, a tutorial request that is neither forced nor repeating
            // explains that spoons are locked. Neither of the event's callbacks runs on this path.
            Singleton<EventManager>.Instance.TriggerEvent(new TutorialEvent("tutorial_golden_spoons_locked", null, null, false, false, 5f));
        }
        return true;
    }
}

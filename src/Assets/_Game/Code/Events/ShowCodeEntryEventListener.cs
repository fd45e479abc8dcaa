/*
 * Shows the code entry view by cloning its prefab from the scenes bundle under a fixed-ratio
 * canvas. The view is initialised with the game model, the friended controller and the event's
 * dismiss callback.
 */
using UnityEngine;

public class ShowCodeEntryEventListener : IEventListener
{

    private GameModel _gameModel;
    private FriendedController _friendedController;
    private Canvas _canvasConstantRatio;

    public ShowCodeEntryEventListener(GameModel gameModel, FriendedController friendedController, Canvas canvasConstantRatio)
    {
        _gameModel = gameModel;
        _friendedController = friendedController;
        _canvasConstantRatio = canvasConstantRatio;
    }

    public bool HandleEvent(IEvent evt)
    {
        ShowCodeEntryEvent showCodeEntryEvent = evt as ShowCodeEntryEvent;

        var go = Singleton<AssetBundleLibrary>.Instance.LoadGameObject(AssetBundleType.SCENES, "shared_codecracker", "CodeCracker");
        var prefab = go.GetComponent<CodeCrackerView>();

        // The canvas is pointed at the current main camera before the view is cloned under it.
        _canvasConstantRatio.worldCamera = Camera.main;
        GameObject.Instantiate(
            prefab,
            _canvasConstantRatio.transform
        ).Init(_gameModel, _friendedController, showCodeEntryEvent.onDismiss);

        return true;
    }
}

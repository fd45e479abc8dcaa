/*
 * Shows an offline pop-up by cloning the offline view prefab under a canvas chosen by the active
 * scene's name, then passing it the event's text and callbacks.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class OffLineEventListener : IEventListener
{
    /// <summary>
    /// Canvas cached from scenes other than Bootstrap. Unity reports a destroyed object as null, so
    /// a canvas from an unloaded scene triggers a fresh lookup by name.
    /// </summary>
    private GameObject _canvas;

    public OffLineEventListener()
    {
    }

    public bool HandleEvent(IEvent evt)
    {
        OffLineEvent offLineEvent = evt as OffLineEvent;

        string sceneName = SceneManager.GetActiveScene().name;

        GameObject theCanvas;
        // The Bootstrap canvas is found by name on every call and is never stored in the cache.
        if (sceneName == "Bootstrap")
        {
            theCanvas = GameObject.Find("BootstrapCanvas");
        }
        else
        {
            if(_canvas == null)
            {
                _canvas = GameObject.Find("Canvas");
            }

            theCanvas = _canvas;
        }

        var go = Singleton<AssetBundleLibrary>.Instance.LoadGameObject(AssetBundleType.SCENES, "shared_base", "OfflineGroup");

        GameObject.Instantiate(
            go.GetComponent<OfflineView>(),
            theCanvas.transform
        ).Setup(offLineEvent.customText, offLineEvent.onRetry, offLineEvent.onCancel, ShowCancelButton(sceneName));

        return true;
    }

    private bool ShowCancelButton(string sceneName)
    {
        // Game, Bootstrap and Introduction hide the cancel button; every other scene shows it.
        if (sceneName == "Game" || sceneName == "Bootstrap" || sceneName == "Introduction")
            return false;
        else
            return true;
    }
}

/*
 * Map button that opens a named scene. Its own AddListener wires a click handler that repeats the
 * base class's online-or-cached check. On success it marks the scene's hidden-egg area visited and
 * opens the scene by its enum name; otherwise it raises an offline prompt with a scene-specific
 * message. Its cache check looks up the seasonal replacement scene while a season is active.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class MapSceneButton : MapButton
{
    [SerializeField] private MapScenesEnum _sceneEnum;

    public void AddListener(GameModel gameModel, System.Action<string> openChosenScene, Action onReturnOnlineRetry)
    {
        this._onReturnOnlineRetry = onReturnOnlineRetry;

        var sceneName = _sceneEnum.ToString();

        this._button.onClick.AddListener(() =>
        {
            var conditionWhenPlayerIsOffLineDuringGameplay = OffLineController.previousIsOnlineStatus && OffLineController.isOnline;
            var conditionWhenPlayerIsOffLineDuringHomeOrNavigateToMap = _availableOffLine && HasSceneBundleInCache();

            if (conditionWhenPlayerIsOffLineDuringHomeOrNavigateToMap || conditionWhenPlayerIsOffLineDuringGameplay)
            {
                // The area is marked visited before the scene is opened.
                gameModel.HiddenEggsModel.MarkHiddenEggAreaAsVisited(this._sceneEnum);
                openChosenScene(sceneName);
            }
            else
            {
                var offlineText = "";

                // Cinema and Sanctuary have their own offline text keys; every other scene uses
                // the generic missing-assets key.
                switch (sceneName)
                {
                    case "Cinema":
                        offlineText = "offline_map_cinema";
                        break;
                    
                    case "Sanctuary":
                        offlineText = "offline_map_sanctuary";
                        break;
                    
                    default:
                        offlineText = "offline_missing_assets";
                        break;
                }

                Singleton<EventManager>.Instance.TriggerEvent(new OffLineEvent(offlineText, onReturnOnlineRetry, OnCancel));
            }
        });
    }

    private void OnCancel()
    {
        // Cancelling the prompt also runs the retry action.
        _onReturnOnlineRetry();
    }

    protected override bool HasSceneBundleInCache()
    {
        var sceneName = _sceneEnum.ToString();

        if (SeasonalEventManager.Instance.IsSeasonActive)
        {
            // Only the cache lookup uses the replacement name; the scene opened on click is still
            // the enum name.
            sceneName = SeasonalEventManager.Instance.GetReplacementSceneName(sceneName);
        }

        return OffLineController.HasSceneBundleInCache(sceneName);
    }
}

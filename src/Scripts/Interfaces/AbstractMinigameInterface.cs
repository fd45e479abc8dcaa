/*
 * Base for minigame areas, adding a settings view, update pausing and a LoadGame entry point on
 * top of the play area's setup task queue. LoadGame stores the moshling, return location and event
 * handler, then starts the inherited setup. The settings view is created from a bundle prefab, in
 * LoadArea or in legacy standalone mode, and DisposeArea destroys it. While _minigamePaused is
 * set, Update skips the base update, so UpdateArea does not run.
 */
using UnityEngine;
using UnityEngine.UI;

public abstract class AbstractMinigameInterface : AbstractPlayAreaInterface {
    private MinigameSettingsView _settingsView;
    protected object _moshling;
    protected string _returnLocation;
    protected IMinigameEventHandler _minigameEventHandler;
    protected bool _minigamePaused;

    /// <summary>
    /// Replaces the base Start rather than calling it, adding a legacy path for when the bootstrap
    /// is turned off.
    /// </summary>
    public override void Start() {
        if (runInStandaloneMode) {
            if(_useStandAloneBootstrap) {
                UseStandAloneBootstrap();
            } else {
                UseLegacyStandaloneMode();
            }
        }
    }

    /// <summary>
    /// Builds its own screen-space canvas and settings view, then loads with an empty request and
    /// StartArea as the completion callback.
    /// </summary>
    private void UseLegacyStandaloneMode() {
        SetupStandaloneParams();
        // Create Canvas
        GameObject canvasGO = new GameObject("Canvas");
        Canvas canvas = canvasGO.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceCamera;
        canvas.sortingOrder = 900;
        CanvasScaler canvasScaler = canvasGO.AddComponent<CanvasScaler>();
        canvasScaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        canvasGO.AddComponent<GraphicRaycaster>();
        CreateSettingsView(new object[0]);
        MinigameLoadRequest minigameLoadRequest = new MinigameLoadRequest(null, "");
        LoadGame(minigameLoadRequest, StartArea, new StandaloneMiniGameEventHandler());
    }

    protected override void Update() {
        if(_minigamePaused == false) {
            base.Update();
        }
    }

    public void OnApplicationPause(bool paused) {
        // The settings view is shown only when the app is paused and a settings view exists.
        if(paused == true && _settingsView != null) {
            ShowSettings();
        }
    }

    public override void LoadArea(System.Action onAreaLoaded, GameModel gameModel, GameController gameController, object[] sceneParams, LoadingScreenView loadingScreenView) {
        CreateSettingsView(sceneParams);
        base.LoadArea(onAreaLoaded, gameModel, gameController, sceneParams, loadingScreenView);
    }

    public override void DisposeArea() {
        Destroy(_settingsView.gameObject);
    }

    public virtual void LoadGame(MinigameLoadRequest minigameLoadRequest, System.Action onLoadComplete, IMinigameEventHandler minigameEventHandler) {
        _moshling = minigameLoadRequest.moshling;
        _returnLocation = minigameLoadRequest.returnLocation;
        // Load assigns the same callback to _onAreaLoaded again.
        _onAreaLoaded = onLoadComplete;
        _minigameEventHandler = minigameEventHandler;
        Load(onLoadComplete);
    }

    public void ShowSettings() {
        _settingsView.Show();
    }

    public virtual void TogglePaused(bool paused) {
        _minigamePaused = paused;
    }

    private void CreateSettingsView(object[] sceneParams) {
        MinigameSettingsView settingsPrefab = Singleton<AssetBundleLibrary>.Instance.LoadGameObject(AssetBundleType.SCENES, "shared_base", "MinigameSettings").GetComponent<MinigameSettingsView>();
        _settingsView = Instantiate(settingsPrefab);
        // Parented under the scene object named "CanvasConstantRatio", keeping the prefab's local
        // layout because worldPositionStays is false.
        _settingsView.transform.SetParent(GameObject.Find("CanvasConstantRatio").transform, false);
        _settingsView.Setup(this, sceneParams);
    }
}

/*
 * Drives startup from one scene object. Awake configures logging, texture upload and thread
 * culture, initialises the asset bundle library and loads the shared_base bundle. That bundle's
 * callback shows the loading screen, initialises audio and video, and starts the bootstrap
 * components. The components run one at a time, each starting only after the previous one calls
 * its completion callback. Once the list is empty, event listeners and upgrades are handled, the
 * scene_game bundle is loaded, and the Game scene loads asynchronously before this object destroys
 * itself.
 */
#region
  using System.Collections;
  using System.Collections.Generic;
  using System.Globalization;
  using System.Threading;
  using UnityEngine;
  using UnityEngine.SceneManagement;
#endregion

public class BootstrapController : MonoBehaviour
{
    #region Inspector Fields
    [SerializeField]
    private TextAsset _serviceBinding;
    [SerializeField]
    private AudioManager _audioManager;
    [SerializeField]
    private VideoManager _videoManager;
    [SerializeField]
    private Canvas _bootstrapCanvas;
    /// <summary>
    /// Only its scenesBundleNames list reaches the asset bundle library; the other bundle lists are
    /// passed whole.
    /// </summary>
    [SerializeField]
    public BundleListModel streamingAssetsBundleList;
    [SerializeField]
    public BundleListModel permanentAssetsBundleList;
    [SerializeField]
    public BundleListModel bundleToCacheList;
    [SerializeField]
    private SceneBundlesDependencies _sceneBundlesDependenciesModel;
    #endregion

    #region Fields
    /// <summary>
    /// Created in ShowLoadingScreen, so every later step depends on the shared_base bundle having
    /// loaded first.
    /// </summary>
    private LoadingScreenView _loadingScreenView;
    /// <summary>
    /// Front of the list is consumed first, and an item is removed before its Init runs, so it
    /// holds only components not yet started.
    /// </summary>
    private List<IBootstrapComponent> _components;
    private IBootstrapComponent _currentComponent;
    private int _loadedComponents;
    private int _totalComponentsToLoad;
    /// <summary>
    /// Held while LoadGameSceneRoutine waits on the Game scene load, then cleared.
    /// </summary>
    private AsyncOperation _sceneLoadAsyncOperation;
    #endregion

    #region Bootstrap
    private void Awake()
    {
        // Turns off Unity logger output for the whole app, so the Debug.Log and Debug.LogError
        // calls here and in the components print nothing while this stays false.
        UnityEngine.Debug.unityLogger.logEnabled =
            false;
        // Async texture and mesh uploads get 15 ms per frame and a 16 MB buffer that stays
        // allocated between uploads.
        QualitySettings.asyncUploadTimeSlice = 15;
        QualitySettings.asyncUploadBufferSize = 16;
        QualitySettings.asyncUploadPersistentBuffer = true;
        CultureInfo culture = new CultureInfo( 127 );
        // Only the calling thread's culture changes; other threads keep their own formatting and
        // parsing rules.
        Thread.CurrentThread.CurrentCulture = culture;
        // Must run before any bundle content is read, because ShowLoadingScreen and
        // ForceUpdateComponent both load prefabs through this library.
        Singleton<AssetBundleLibrary>.Instance.Init(
            streamingAssetsBundleList.scenesBundleNames,
            permanentAssetsBundleList,
            _sceneBundlesDependenciesModel,
            bundleToCacheList );
        // The rest of startup continues in ShowLoadingScreen, which runs once shared_base has
        // loaded.
        Singleton<AssetBundleManager>.Instance
          .LoadIndividualBundle(
             AssetBundleType.SCENES,
             "shared_base",
             ShowLoadingScreen );
    }

    private void OnBaseBundleLoadFail()
    {
        Debug.LogError( "[BootstrapController] Unable to loaded base bundle " );
    }

    private void ShowLoadingScreen()
    {
        LoadingScreenView loadingScreenViewComponent =
            Singleton<AssetBundleLibrary>.Instance.LoadGameObject(
               AssetBundleType.SCENES, "shared_base", "loadingscreen" )
            .GetComponent<LoadingScreenView>();
        // Parented under the bootstrap canvas, so ContinueBootstrapSetup can keep the screen alive
        // across scene loads by keeping that parent.
        _loadingScreenView =
            Instantiate<LoadingScreenView>(
               loadingScreenViewComponent,
               _bootstrapCanvas.transform );
        _loadingScreenView.Init();
        _loadingScreenView.BootstrapSetup();
        ContinueBootstrapSetup();
    }

    private void ContinueBootstrapSetup()
    {
        _audioManager.Init();
        _videoManager.Init();
        InitDeviceSettings();
        // Keeps the loading screen's parent, the bootstrap canvas transform, through the switch to
        // the Game scene, so the screen stays up while Game loads.
        DontDestroyOnLoad(
            _loadingScreenView
            .transform.parent );
        BootstrapComponents();
    }

    /// <summary>
    /// Specific device settings go here.
    /// </summary>
    private void InitDeviceSettings()
    {
        // In Unity, -1 means SleepTimeout.NeverSleep, so the screen does not dim or lock.
        Screen.sleepTimeout =
            -1;
    }

    /// <summary>
    /// Bootstraps each of the components for the game to use
    /// </summary>
    private void BootstrapComponents()
    {
        Debug.Log( "[BootstrapController] BootstrapComponents" );
        // Registered before any component runs, so offline events raised during component setup
        // already have a handler. The event key is the full type name of OffLineEvent.
        OffLineControllerEvents();
        // List order is the initialisation order. For example, ForceUpdateComponent runs after the
        // persistence, manifest, resource version, localization and license steps, and can stop
        // every step after it.
        _components =
          new List<IBootstrapComponent>
            {
                new PersistanceComponent(),
                new ManifestBundleComponent(),
                new ResourceVersionComponent(),
                new LocalizationComponent(),
                new LicenseComponent( _serviceBinding ),
                new ForceUpdateComponent(),
                new GameVersionComponent(),
                new ConsoleComponent(),
                new TweenComponent(),
                new FacebookComponent(),
                new NotificationComponent(),
                new FirebaseComponent(),
                new DateTimeEventComponent(),
                new SeasonalEventComponent()
            };
        _totalComponentsToLoad =
            _components
                .Count;
        // The progress total is the component count plus two steps that come after the components.
        // With the 14 components listed it is 16, and OnGameSceneBundlesLoaded adds one of the
        // extra steps.
        _loadingScreenView.InitProgress
        (
            "Waking up Snozzle Wobbleson",
            _totalComponentsToLoad + 2,
            () => {},
            false
        );
        StartCoroutine
        (
            ProcessNextComponent()
        );
    }

    private void OffLineControllerEvents()
    {
        Singleton<EventManager>.Instance
            .AddListener(
                new OffLineEventListener(),
                typeof(OffLineEvent).ToString(),
                EventListenerGroupEnums.None
            );
    }

    private IEnumerator ProcessNextComponent()
    {
        // Waiting for the end of the frame means a component that completes synchronously does not
        // recurse straight into the next Init. Each one starts in a fresh coroutine, which keeps
        // the call stack shallow.
        yield return new WaitForEndOfFrame();
        if (_components.Count > 0)
        {
            _currentComponent =
                _components
                    [ 0 ];
            _components.RemoveAt( 0 );
            _currentComponent
                .Init
                (
                    HandleComponentInitialised,
                    HandleComponentError
                );
        }
        else
        {
            // Reached only after every component has reported completion through
            // HandleComponentInitialised.
            HandleBootstrapComplete();
        }
    }

    private void HandleComponentInitialised()
    {
        // Each completion advances the loading bar one step and schedules the next component.
        _loadedComponents++;
        _loadingScreenView.AddTaskCompleted();
        StartCoroutine
        (
            ProcessNextComponent()
        );
    }

    private void HandleComponentError(
        string errorMessage )
    {
        // Only logs here; no next component is scheduled, so after an error the sequence halts and
        // HandleBootstrapComplete is never reached.
        Debug.Log
        (
            "[BootstrapController]  Bootstrap failed" );
        Debug.Log
        (
            errorMessage );
    }
    #endregion

    #region Register Events and Bootstrap Complete
    private void RegisterEvents()
    {
        // One analytics listener and one audio listener are each registered under several event
        // names.
        EventManager eventManagerRef =
            Singleton<EventManager>.Instance;
        AnalyticEventListener analyticsEventListener =
            new AnalyticEventListener();
        eventManagerRef.AddListener(
            analyticsEventListener,
            "AnalyticViewEvent",
            EventListenerGroupEnums.None );
        eventManagerRef.AddListener(
            analyticsEventListener,
            "AnalyticFTUEEvent",
            EventListenerGroupEnums.None );
        eventManagerRef.AddListener(
            analyticsEventListener,
            "FacebookAnalyticEvent",
            EventListenerGroupEnums.None );
        eventManagerRef.AddListener(
            analyticsEventListener,
            "FacebookStandardEvent",
            EventListenerGroupEnums.None );
        // Finds the audio manager by object name instead of using _audioManager, so an object
        // named AudioManager must exist when bootstrap completes.
        AudioEventListener audioEventListenerRef =
            new AudioEventListener(
                GameObject
                    .Find( "AudioManager" )
                    .GetComponent<AudioManager>() );
        eventManagerRef.AddListener(
            audioEventListenerRef,
            "PlayAudioEvent",
            EventListenerGroupEnums.None );
        eventManagerRef.AddListener(
            audioEventListenerRef,
            "PauseAudioEvent",
            EventListenerGroupEnums.None );
        eventManagerRef.AddListener(
            audioEventListenerRef,
            "MuteAudioEvent",
            EventListenerGroupEnums.None );
        eventManagerRef.AddListener(
            audioEventListenerRef,
            "PlayLoopingSfxEvent",
            EventListenerGroupEnums.None );
        eventManagerRef.AddListener(
            audioEventListenerRef,
            "StopLoopingSfxEvent",
            EventListenerGroupEnums.None );
        eventManagerRef.AddListener(
            audioEventListenerRef,
            "ChangeMusicVolumeEvent",
            EventListenerGroupEnums.None );
        eventManagerRef.AddListener(
            audioEventListenerRef,
            "MoshlingAudioEvent",
            EventListenerGroupEnums.None );
        eventManagerRef.AddListener(
            audioEventListenerRef,
            "VideoAudioHandlerEvent",
            EventListenerGroupEnums.None );
        // Video toggles are applied before the video listener starts receiving events.
        _videoManager.SetToggles();
        VideoEventListener videoEventListenerRef =
            new VideoEventListener( _videoManager );
        eventManagerRef.AddListener(
            videoEventListenerRef,
            "PlayFullScreenVideoEvent",
            EventListenerGroupEnums.None );
        eventManagerRef.AddListener(
            videoEventListenerRef,
            "StopFullScreenVideoEvent",
            EventListenerGroupEnums.None );
    }

    private void HandleBootstrapComplete()
    {
        Debug.Log
        (
            "[BootstrapController]  Bootstrap has completed successfully!" );
        // Listeners and upgrade handling come before the scene_game bundle load starts, so both
        // are in place before the Game scene loads.
        RegisterEvents();
        UpgradeController.CheckUpgradable();
        UpgradeController.HandleUpgradesBeforeGameModel();
        Singleton<AssetBundleManager>.Instance
          .LoadIndividualBundle(
             AssetBundleType.SCENES,
             "scene_game",
             OnGameSceneBundlesLoaded );
    }

    private void OnGameSceneBundlesLoaded()
    {
        Debug.Log( "[BootstrapController]  OnGameSceneBundlesLoaded" );
        _loadingScreenView.AddTaskCompleted();
        StartCoroutine( LoadGameSceneRoutine() );
    }

    private IEnumerator LoadGameSceneRoutine()
    {
        // Keeps this controller alive through the scene switch so the coroutine can finish. The
        // controller then destroys itself after telling the loading screen that loading is done.
        DontDestroyOnLoad(
            gameObject );
        _sceneLoadAsyncOperation =
            SceneManager.LoadSceneAsync( "Game" );

        // Resumes once the Game scene has loaded and activated.
        yield return _sceneLoadAsyncOperation;
        _loadingScreenView.LoadingTaskFinished();
        _sceneLoadAsyncOperation =
            null;
        Destroy( gameObject );
    }
    #endregion
}

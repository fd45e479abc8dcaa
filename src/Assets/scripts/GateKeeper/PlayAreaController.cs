/*
 * Runs app boot and every scene transition as a chain of callbacks and coroutines. Setup builds
 * the loading screen and loads asset bundle groups, first an optional cache refresh and then the
 * permanent scene, item and moshling bundles, before calling the game controller. StartGame shows
 * the GDPR or membership-removal popup when needed and then loads the first play area. A later
 * transition shows the loading screen, disposes of the old area, loads EmptyScene, frees assets
 * and bundles, and checks online state. It then downloads the scene's bundles, loads the scene,
 * finds its AbstractPlayAreaInterface and sets it up. _isCurrentlyLoading drops overlapping
 * play-area requests until setup reports back.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using TMPro;

using UnityEngine;
using UnityEngine.SceneManagement;

using Random = UnityEngine.Random;

public class PlayAreaController : MonoBehaviour
{
   /// <summary>
   /// This prefab is used only as the key for the seasonal replacement in RefreshLoadingScreen; the
   /// first loading screen comes from a bundle.
   /// </summary>
   [SerializeField] private LoadingScreenView _loadingScreenPrefab;
   [SerializeField] private Canvas _canvas;
   /// <summary>
   /// Parent for the GDPR and membership-removal popups, attached with worldPositionStays false.
   /// </summary>
   [SerializeField] private Canvas _canvasConstantRatio;
   [SerializeField] private MaterialsListModel _fontMaterialsListModel;

   /// <summary>
   /// Shared by the whole transition chain. LoadSceneRoutine overwrites it with the seasonal
   /// replacement name, so the name check in LoadScenePlayArea compares against the scene actually
   /// loaded.
   /// </summary>
   private string _sceneToLoad;
   private object[] _sceneParams;
   private MinigameLoadRequest _minigameLoadRequest;
   private AbstractPlayAreaInterface _playAreaInterface;
   private GameController _gameController;
   private GameModel _gameModel;
   private AsyncOperation _sceneLoadAsyncOperation;
   /// <summary>
   /// Tasks run one at a time in list order; _bundleLoadTaskIndex points at the next one to start.
   /// </summary>
   private List<ITask> _bundleLoadTasks = new List<ITask>();

   /// <summary>
   /// Scene names already reported for low memory, so each scene is reported at most once while
   /// this controller lives.
   /// </summary>
   private List<string> _onLowMemoryScenes = new List<string>();

   private IMinigameEventHandler _minigameEventHandler;
   private LoadingScreenView _loadingScreenView;
   private bool _usingSeasonalLoadingScreen;
   private int _bundleLoadTaskIndex;
   /// <summary>
   /// Set by LoadPlayArea and cleared only in OnAreaLoaded, after the new area finishes setup.
   /// </summary>
   private bool _isCurrentlyLoading;
   /// <summary>
   /// The task now running; progress polling reads it, and it is null between tasks.
   /// </summary>
   private ITask _currentTasks;

   private Dictionary<string, int> _editorSceneBuildList;
   
   /// <summary>
   /// Order matters here. Materials and the loading screen must exist before
   /// _loadingScreenView.Setup and the bundle chain, which reports progress to that view. The
   /// sceneLoaded handler is attached before any scene load this controller starts.
   /// </summary>
   public void Setup(GameController gameController)
   {
      Debug.Log("[PlayAreaController] Setup");

      Application.lowMemory += OnLowMemory;

      _gameController = gameController;
      
      _isCurrentlyLoading = false;
      
      LoadBundlesMaterialsShaders();
      InitLoadingScreen();

      Debug.Log("[PlayAreaController] Setup");

      // OnLoadingScreenDown starts tearing down the old area, and StartNewPlayArea starts the new
      // one; the view decides when each fires.
      _loadingScreenView.Setup(OnLoadingScreenDown, StartNewPlayArea);
      
      // This handler is given to every minigame in LoadScenePlayArea.
      _minigameEventHandler = new IntegratedMiniGameEventHandler ();
      
      SceneManager.sceneLoaded += OnSceneLoaded;
      
      StartLoadingPermanentBundles();
   }

   private void OnLowMemory ()
   {
      string currentSceneName = SceneManager.GetActiveScene () . name;
      Debug.LogWarning ("[PlayAreaController] OnLowMemory : " + currentSceneName);
      
      // Analytics fire once per scene name, but unused assets are unloaded on every low-memory
      // warning.
      if (!_onLowMemoryScenes . Contains (currentSceneName))
      {
         _onLowMemoryScenes.Add (currentSceneName);
         
         // For example, the active scene "Map" gives "Map_" followed by the OS, device model and
         // device type, joined with underscores.
         string info = string.Format ("{0}_{1}_{2}_{3}",
                                      currentSceneName,
                                      SystemInfo.operatingSystem,
                                      SystemInfo.deviceModel,
                                      SystemInfo.deviceType);
         
         Debug.LogWarning ("[PlayAreaController] OnLowMemory info : " + info);
         
         Singleton<EventManager>.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.OnLowMemory,
                                                                           new Dictionary<string, object>
                                                                           {
                                                                              { "OnLowMemory", info}
                                                                           }));
      }
      
      
      Resources.UnloadUnusedAssets ();
   }

   private void InitLoadingScreen()
   {
      // The loading screen prefab is read from the "shared_base" scenes bundle.
      LoadingScreenView loadingScreenViewPrefab = Singleton<AssetBundleLibrary>.Instance . 
         LoadGameObject (AssetBundleType.SCENES, 
                         "shared_base", 
                         "loadingscreen").
         GetComponent<LoadingScreenView>();
      
      _loadingScreenView = Instantiate(loadingScreenViewPrefab, _canvas.transform);
      
      
      _loadingScreenView.Init();
      _loadingScreenView.BootstrapSetup();
      
      // The bootstrap canvas is destroyed only after the replacement view has been created and
      // initialised.
      Destroy(GameObject.Find("BootstrapCanvas"));
   }

   private void LoadBundlesMaterialsShaders()
   {
      Singleton<AssetBundleLibrary>.Instance.SetGAFObjectsGroupShader();
      
      // set the shader of every font material
      Shader fontShader = Shader.Find("TextMeshPro/Mobile/Distance Field");
      // Every material in the list gets the shader found by name; Shader.Find returns null if no
      // shader has that name.
      for (int i = 0; i < _fontMaterialsListModel.materials.Length; i++)
      {
         _fontMaterialsListModel.materials[i].shader = fontShader;
      }
   }

   private void StartLoadingPermanentBundles()
   {
      Debug.LogWarning("[PlayAreaController] StartLoadingPermanentBundles");
      
      // On a bundle update, the cache refresh runs first and then continues into
      // LoadAllPermanentBundles.
      if (VersionManager.isBundleUpdate)
      {
         AppUpdateCachedBundles();
      }
      else
      {
         LoadAllPermanentBundles();
      }
   }

   private void OnUpdateCachedBundlesProgress()
   {
      float progress = Singleton<AssetBundleManager>.Instance.assetDownloadProgress;
      _loadingScreenView.UpdateProgressAmount(progress);
   }

   private void AppUpdateCachedBundles()
   {
      Debug.LogWarning("[PlayAreaController] AppUpdateCachedBundles");
      
      // There are 4 progress steps. The scene, item and moshling stages each call AddTaskCompleted
      // in the next callback, and UpdateCacheBundleFinished calls LoadingTaskFinished after the
      // intro video.
      _loadingScreenView.InitProgress("Buster is updating your game", 4, OnUpdateCachedBundlesProgress, true);
      
      UpdateSceneCacheBundles ();
   }

   private void UpdateSceneCacheBundles ()
   {
      Debug.Log("[PlayAreaController] UpdateSceneCacheBundles");
      List<string> scenes = Singleton<AssetBundleLibrary>.Instance.BundlesToCache.scenesBundleNames;
      // Each LoadBundleGroup callback starts the next stage: scenes, then items, then moshlings,
      // then the intro video, then UpdateCacheBundleFinished.
      Singleton<AssetBundleManager>.Instance.LoadBundleGroup (AssetBundleType.SCENES, scenes, UpdateItemsCacheBundles);
   }
   
   private void UpdateItemsCacheBundles ()
   {
      _loadingScreenView.AddTaskCompleted();
      Debug.Log("[PlayAreaController] UpdateItemsCacheBundles");

      List<string> items = Singleton<AssetBundleLibrary>.Instance.BundlesToCache.itemsBundleNames;
      Singleton<AssetBundleManager>.Instance.LoadBundleGroup (AssetBundleType.ITEMS, items, UpdateMoshlingsCacheBundles);
   }

    private void UpdateMoshlingsCacheBundles ()
   {
      _loadingScreenView.AddTaskCompleted();
      Debug.LogWarning("[PlayAreaController] UpdateMoshlingsCacheBundles");

      // The moshling group is every listed cache bundle name plus the bundle of each obtained or
      // pre-chosen moshling that has no cached version.
      List<string> names = new List<string> ();
      
      for (int i = 0; i < Singleton<AssetBundleLibrary>.Instance.BundlesToCache.moshlingBundleNames.Count; i++)
      {
         names.Add (Singleton<AssetBundleLibrary>.Instance.BundlesToCache.moshlingBundleNames[i]);
      }

      MoshlingLibrary moshlingLibrary = _gameController.GameModel.MoshlingLibrary;

      List<MoshlingModel> obtainedMoshlings = moshlingLibrary.GetObtainedMoshlings (false);

      List<int> reservedFutureMoshlings = moshlingLibrary.MoshlingGenerator.
         preChosenUniqueMoshlingPool;
         
      for (int i = 0; i < reservedFutureMoshlings.Count; i++)
      {
         int moshlingId = reservedFutureMoshlings[i];

         // Pool entries equal to -1 are skipped.
         if (moshlingId != -1)
         {
            obtainedMoshlings.Add (moshlingLibrary.GetMoshlingModel (moshlingId));
         }
      }
      
      List<Hash128> versions = new List<Hash128>();

      for (int i = 0; i < obtainedMoshlings.Count; i++)
      {
         string name = obtainedMoshlings[i].moshlingInfo.filename;

         // The list is reused across iterations and cleared first, so the count reflects only this
         // bundle.
         versions.Clear();
         
         Caching.GetCachedVersions (name, versions);
         
         // Only bundles with no cached version are added, so moshlings already in the cache are
         // not requested again.
         if (versions.Count == 0)
         {
            names.Add (name);
         }
      }
      

      Singleton<AssetBundleManager>.Instance.LoadBundleGroup (AssetBundleType.MOSHLING, names, GetIntroVideo);
   }

   private void GetIntroVideo()
   {
      _loadingScreenView.AddTaskCompleted();
      Debug.Log("[PlayAreaController] GetIntroVideo");
      Singleton<AssetBundleManager>.Instance.DownloadIntroVideo(UpdateCacheBundleFinished);
   }

   private void UpdateCacheBundleFinished()
   {
      Debug.Log("[AssetBundleManager] UpdateCacheBundleFinished");

      _loadingScreenView.LoadingTaskFinished();

      // Bundles left unused by the refresh are unloaded before the permanent set is loaded.
      Singleton<AssetBundleManager>.Instance.UnloadAllUnusedBundles();

      LoadAllPermanentBundles();
   }
   
   private void LoadAllPermanentBundles()
   {
      Debug.LogWarning("[PlayAreaController] LoadAllPermanentBundles");

      // shared_gdpr joins the permanent scene bundles whenever StartGame would show one of the
      // popups.
      if (!HasSeenGDPRPopUp() || NeedToShowMemberShipRemovalPopUp())
      {
         Singleton<AssetBundleLibrary>.Instance.scenesPermanentBundles.Add("shared_gdpr");
      }

      // There are 3 progress steps: AddTaskCompleted after the scene group, another after the item
      // group, and LoadingTaskFinished after the moshling group.
      _loadingScreenView.InitProgress("Counting Moshlings", 3, OnLoadAllItemsBundlesProgress);
      Singleton<AssetBundleManager>.Instance.LoadBundleGroup(AssetBundleType.SCENES, 
                                    Singleton<AssetBundleLibrary>.Instance.scenesPermanentBundles,
                                    LoadAllItemsBundles);
   }

   private void OnLoadAllItemsBundlesProgress()
   {
      float progress = Singleton<AssetBundleManager>.Instance.assetDownloadProgress;
      _loadingScreenView.UpdateProgressAmount(progress);
   }

   private void LoadAllItemsBundles()
   {
      _loadingScreenView.AddTaskCompleted();
      Debug.Log("[PlayAreaController] LoadAllItemsBundles");
      Singleton<AssetBundleManager>.Instance.LoadBundleGroup(AssetBundleType.ITEMS, 
                                    Singleton<AssetBundleLibrary>.Instance.itemsPermanentBundles,
                                    LoadAllMoshlingsBundles);
   }

   private void LoadAllMoshlingsBundles()
   {
      _loadingScreenView.AddTaskCompleted();
      Debug.Log("[PlayAreaController] LoadAllMoshlingsBundles");
      
      Singleton<AssetBundleManager>.Instance.
         LoadBundleGroup(AssetBundleType.MOSHLING,
                         Singleton<AssetBundleLibrary>.Instance.moshlingPermanentBundles,
                         OnBundlesLoadFinished);
   }

   private void OnBundlesLoadFinished()
   {
      Debug.Log("[PlayAreaController] OnBundlesLoadFinished");
      
      _loadingScreenView.LoadingTaskFinished();
      
      _gameController.InitGameController();
   }

   public void StartGame( GameModel gameModel)
   {
      Debug.Log("[PlayAreaController] StartGame");
      
      _gameModel = gameModel;

      // BeginGame runs directly only when GDPR counts as seen and no membership removal is
      // pending; otherwise the shared_gdpr bundle is loaded first.
      if (HasSeenGDPRPopUp() && !NeedToShowMemberShipRemovalPopUp())
      {
         BeginGame();
      }
      else
      {
         Singleton<AssetBundleManager>.Instance.
            LoadIndividualBundle(AssetBundleType.SCENES, "shared_gdpr", OnGDRPBundleLoaded);
      }
   }

   private void OnGDRPBundleLoaded()
   {
      // The membership-removal popup takes priority over GDPR, and both popups are given BeginGame
      // to call when done.
      if (NeedToShowMemberShipRemovalPopUp())
      {
         ShowMemberShipRemovalPopUp();
      }
      else
      {
         ShowGDPRPopUp();
      }
   }
   
   private bool HasSeenGDPRPopUp()
   {
      Debug.Log("[PlayAreaController] HasSeenGDPRPopUp");
      
      if (!VersionManager.IsFeatureAvailable(VersionID.gdprActivated))
      {
         // With the GDPR feature off, the popup counts as already seen.
         return true;
      }

      // bool.Parse accepts only "True" or "False", in any case and with surrounding whitespace;
      // any other stored value, including null, throws.
      return bool.Parse(PersistanceSystem.GetValueFor(PersistanceKey.GDPR_SEEN));
   }

   private void ShowGDPRPopUp()
   {
      Debug.Log("[PlayAreaController] ShowGDPRPopUp");

      GdprView gdprPopUp = Instantiate(Singleton<AssetBundleLibrary>.Instance.
         LoadGameObject(AssetBundleType.SCENES, "shared_gdpr", "GDPR_PopUp").
         GetComponent<GdprView>());
      
      gdprPopUp.transform.SetParent(_canvasConstantRatio.transform, false);
      gdprPopUp.Setup(BeginGame);
   }
   
   private bool NeedToShowMemberShipRemovalPopUp()
   {
      Debug.Log("[PlayAreaController] NeedToShowMemberShipRemovalPopUp");

      string membershipRemoval = PersistanceSystem.GetValueFor(PersistanceKey.MEMBERSHIP_REMOVAL_POPUP);

      // Any non-empty stored value means the popup must be shown.
      if (string.IsNullOrEmpty(membershipRemoval))
      {
         return false;
      }

      return true;
   }

   private void ShowMemberShipRemovalPopUp()
   {
      Debug.Log("[PlayAreaController] ShowMemberShipRemovalPopUp");

      MembershipRemovalPopUp gdprPopUp = Instantiate(Singleton<AssetBundleLibrary>.Instance.
         LoadGameObject(AssetBundleType.SCENES, "shared_gdpr", "Membership_Removal_PopUp").
         GetComponent<MembershipRemovalPopUp>());
      
      gdprPopUp.transform.SetParent(_canvasConstantRatio.transform, false);
      gdprPopUp.Setup(_gameModel, BeginGame);
   }

   private void BeginGame()
   {
      Debug.Log("[PlayAreaController] BeginGame");
      
      // Without an adopted moshling the first scene is Introduction. With one, it is Map when the
      // map is unlocked and Sanctuary otherwise.
      string firstScene = "Introduction";

      if (_gameModel.MoshlingLibrary.GetAdoptedMoshling() != null)
      {
         if (_gameModel.LockedContentManager.IsUnlocked(LockedContentType.Map))
         {
            firstScene = "Map";
         }
         else
         {
            firstScene = "Sanctuary";
         }
      }
      
      // firstLoad skips showing the loading screen and goes straight to teardown through
      // OnLoadingScreenDown.
      LoadPlayArea(firstScene, new object[]{}, true);
   }

   public void LoadPlayArea(string sceneName, object[] sceneParams, bool firstLoad = false)
   {
      Debug.LogWarning("[PlayAreaController] LoadPlayArea " + sceneName);

      // "force_return_map" becomes Map with null params, and pending bundle work is dropped. If a
      // load is already running, ForceReturnToMap restarts teardown toward Map at once, and the
      // guard below then ignores this call. If nothing is loading, the normal path loads Map.
      if (sceneName == "force_return_map")
      {
         sceneName = "Map";
         sceneParams = null;
         ForceReturnToMap();
      }

      // Requests that arrive during a load are dropped, not queued.
      if (!_isCurrentlyLoading)
      {
         _isCurrentlyLoading = true;
         _sceneToLoad = sceneName;
         _sceneParams = sceneParams;

         if (!firstLoad)
         {
            RefreshLoadingScreen();
            // The rest of the transition starts from the loading screen's OnLoadingScreenDown
            // callback.
            _loadingScreenView.Show(_sceneToLoad);
         }
         else
         {
            Debug.LogWarning("[PlayAreaController] LoadPlayArea Is first load !");
            OnLoadingScreenDown();
         }
      }
      else
         Debug.LogWarning("[PlayAreaController] LoadPlayArea is already loading something, ignoring...");
   }

   private void ForceReturnToMap ()
   {
      Debug.LogWarning ("[PlayAreaController] ForceReturnToMap ");
      _sceneToLoad = "Map";
      _sceneParams = null;
      _bundleLoadTasks.Clear();
      _bundleLoadTaskIndex = 0;
      _currentTasks = null;
      // Downloads queued in the bundle manager are cancelled as well.
      Singleton<AssetBundleManager>.Instance.ClearBundleToDownload();

      Debug.LogWarning ("[PlayAreaController] _isCurrentlyLoading " + _isCurrentlyLoading);
      
      if (_isCurrentlyLoading)
      {
         OnLoadingScreenDown ();
      }

   }
   
   private void OnLoadingScreenDown ()
   {
      Debug.LogWarning ("[PlayAreaController] OnLoadingScreenDown ");
      
      // The task list is cleared before teardown so tasks from a previous transition are not run
      // again.
      _bundleLoadTasks.Clear();
      _bundleLoadTaskIndex = 0;
      _currentTasks = null;
      
      UnloadOldPlayArea ();
   }

   private void OnValidateOnLineState()
   {
      GetAllBundlesForScenes(_sceneToLoad);
   }

   private void GetAllBundlesForScenes(string name)
   {
      Debug.Log("[PlayAreaController] GetAllBundlesForScenes " + name);
      
      // Dependencies are looked up under the original scene name, then seasonal replacement
      // bundles are substituted.
      name = SeasonalEventManager.Instance.GetOriginalScene(name);
      
      List<string> bundles = Singleton<AssetBundleLibrary>.Instance.ScenesBundlesDependencies[name];
      bundles = SeasonalEventManager.Instance.GetReplacementBundlesNeeded(bundles);
      
      // Each transition adds one group download task for the scene's bundles.
      AddBundleLoadTask(new GroupBundleDownloadTask(_gameModel,
                                                    AssetBundleType.SCENES,
                                                    bundles));
      
      StartCoroutine(StartToLoadScenesBundles());
   }

   /// <summary>
   /// Unlike LoadPlayArea, this neither checks nor sets _isCurrentlyLoading and leaves _sceneParams
   /// as they were. It only stores the request and shows the loading screen, whose down callback
   /// carries on the transition.
   /// </summary>
   public void LoadMinigame(string sceneName, MinigameLoadRequest minigameLoadRequest)
   {
      Debug.LogWarning ("[PlayAreaController] LoadMinigame ");
      _sceneToLoad = sceneName;
      _minigameLoadRequest = minigameLoadRequest;
      _loadingScreenView.Show(_sceneToLoad);
   }

   public void SetCurrentPlayArea (AbstractPlayAreaInterface playAreaInterface)
   {
      _playAreaInterface = playAreaInterface;
   }
   
   private void OnAreaLoaded()
   {
      Debug.Log("[PlayAreaController] OnAreaLoaded ");
      
      // Seasonal additions are applied before the loading flag clears and the area is told loading
      // is complete.
      SeasonalEventManager.Instance.CreateScenePrefab(_sceneToLoad);
      SeasonalEventManager.Instance.ApplySceneColorTweaks(_sceneToLoad);

      _isCurrentlyLoading = false;

      _playAreaInterface.HandleLoadComplete();
   }

   private IEnumerator LoadSceneRoutine(string sceneName)
   {
      // The replacement name is stored so LoadScenePlayArea's name check matches the scene
      // actually loaded.
      sceneName = SeasonalEventManager.Instance.GetReplacementSceneName(sceneName);
      _sceneToLoad = sceneName;
      
      _sceneLoadAsyncOperation = SceneManager.LoadSceneAsync(sceneName);
         
      // Completion is handled by OnSceneLoaded through SceneManager.sceneLoaded, not by this
      // coroutine.
      yield return _sceneLoadAsyncOperation.isDone;
      Debug.Log("[PlayAreaController] sceneLoadAsyncOperation done!");
   }
   
   private void OnSceneLoaded(Scene scene, LoadSceneMode loadSceneMode)
   {
      Debug.Log("[PlayAreaController] OnSceneLoaded");

      // This fires for every scene load, including the intermediate EmptyScene;
      // LoadScenePlayArea's name check filters those out.
      _loadingScreenView.LoadingTaskFinished();
      
      StartCoroutine(LoadScenePlayArea(scene));
   }

   private IEnumerator LoadScenePlayArea(Scene scene)
   {
      yield return new WaitForEndOfFrame();

      // Only the scene named in _sceneToLoad gets set up; other loads stop here.
      if (_sceneToLoad == scene.name)
      {
         _sceneLoadAsyncOperation = null;

         // find the scene's entry point and setup
         _playAreaInterface = FindObjectOfType(typeof(AbstractPlayAreaInterface)) as AbstractPlayAreaInterface;
         
         if (_playAreaInterface != null)
         {
            // Environments receive the game model, scene params and loading screen. Any other area
            // is cast to AbstractMinigameInterface and receives the minigame request and event
            // handler. Both are given OnPlayAreaSetup to call when ready.
            if (_playAreaInterface as AbstractEnvironmentInterface != null)
            {
               _playAreaInterface.LoadArea(OnPlayAreaSetup, _gameModel, _gameController, _sceneParams, _loadingScreenView);
            }
            else
            {
               (_playAreaInterface as AbstractMinigameInterface).LoadGame(_minigameLoadRequest, OnPlayAreaSetup, _minigameEventHandler);
            }
         }
      }
   }

   private void UnloadOldPlayArea ()
   {
      Debug.LogWarning ("[PlayAreaController] UnloadOldPlayArea");
 
      // With no current area, such as on the first load, only the scene and bundle unload runs.
      if (_playAreaInterface != null)
      {
         _playAreaInterface.DisposeArea();
         _playAreaInterface = null;

         Singleton<EventManager> . Instance . 
            TriggerEvent (new ClearTutorialEvent ());
        
         
         Singleton<EventManager> . Instance . TriggerEvent (new ChangeMusicVolumeEvent(0, 2f));
      }
      
      StartCoroutine(UnloadOldSceneAndBundles ());
   }

   private IEnumerator UnloadOldSceneAndBundles()
   {
      Debug.LogWarning ("[PlayAreaController] UnloadOldSceneAndBundles");
      
      // LoadSceneAsync replaces all loaded scenes by default, so the old scene is gone before
      // unused assets and bundles are released.
      AsyncOperation loadSceneAsyncOperation = SceneManager.LoadSceneAsync("EmptyScene");

      yield return loadSceneAsyncOperation;
      Debug.LogWarning ("[PlayAreaController] EmptyScene Loaded");

      AsyncOperation unloadOperation = Resources.UnloadUnusedAssets();
      yield return unloadOperation;
      Debug.LogWarning ("[PlayAreaController] UnloadUnusedAssets done");
      
      _gameModel.AssetBundleManager.UnloadAllUnusedBundles();

      GC.Collect();
      yield return new WaitForEndOfFrame();
      Debug.LogWarning("[PlayAreaController] GC");
      
      // The transition continues only through the callback to OnValidateOnLineState.
      OffLineController.ValidateOnLineState(OnValidateOnLineState);
   }

   private void AddBundleLoadTask(ITask task)
   {
      _bundleLoadTasks.Add(task);
   }

   IEnumerator StartToLoadScenesBundles()
   {
      Debug.LogWarning ("[PlayAreaController] StartToLoadScenesBundles");

      yield return new WaitForEndOfFrame();

      // The step count is the task count plus 1. With one group task there are 2 steps:
      // AddTaskCompleted after the task and LoadingTaskFinished in OnSceneLoaded.
      _loadingScreenView.InitProgress("Brushing Buster's Moustache", 
                                      _bundleLoadTasks.Count + 1, 
                                      OnLoadingScreenViewProgressUpdate);
      
      _bundleLoadTaskIndex = 0;
      // With no tasks, the scene load starts at once.
      if (_bundleLoadTasks.Count > 0)
      {
         ProcessSetupTasks();
      }
      else
      {
         HandleAllBundlesLoaded();
      }
   }
   
   private void ProcessSetupTasks()
   {
      _currentTasks = _bundleLoadTasks[_bundleLoadTaskIndex];
      // The index moves forward before RunTask, so the completion callback can tell whether
      // another task remains.
      _bundleLoadTaskIndex++;

      _currentTasks.RunTask(OnSetupTasksCompleted);
   }
   
   private void OnSetupTasksCompleted()
   {
      _loadingScreenView.AddTaskCompleted();
      if (_bundleLoadTaskIndex < _bundleLoadTasks.Count)
      {
         ProcessSetupTasks();
      }
      else
      {
         _currentTasks = null;
         HandleAllBundlesLoaded();
      }
   }

   private void OnLoadingScreenViewProgressUpdate()
   {
      // Progress updates only while a task runs, and it is null between tasks.
      if (_currentTasks != null)
      {
         float progress = _currentTasks.GetTaskProgress();
         _loadingScreenView.UpdateProgressAmount(progress);
      }
   }
   
   void HandleAllBundlesLoaded()
   {
      LoadScene();
   }

   private void LoadScene()
   {
      Debug.LogWarning("[PlayAreaController] LoadScene");
      StartCoroutine(LoadSceneRoutine(_sceneToLoad));
   }

   private void OnLoadSceneProgressUpdate()
   {
      if (_sceneLoadAsyncOperation != null)
      {
         float progress = _sceneLoadAsyncOperation.progress;
         _loadingScreenView.UpdateProgressAmount(progress);
      }
   }

   private void OnPlayAreaSetup()
   {
      Debug.Log("[PlayAreaController] OnPlayAreaSetup");
      
      // OnAreaLoaded runs before the loading screen hides, so the loading flag is already clear
      // when the screen goes away.
      OnAreaLoaded();
      _loadingScreenView.HideLoadingScreen();
   }

   private void StartNewPlayArea()
   {
      Debug.Log("[PlayAreaController] StartNewPlayArea");
      // Called by the loading screen; it needs _playAreaInterface set by LoadScenePlayArea.
      _playAreaInterface.StartArea();
   }

   void GetScenesInBuiltSettings()
   {
      int scenes = SceneManager.sceneCountInBuildSettings;
      _editorSceneBuildList = new Dictionary<string, int>();
      for (int i = 0; i < scenes; i++)
      {
         _editorSceneBuildList.Add(System.IO.Path.GetFileNameWithoutExtension(SceneUtility.GetScenePathByBuildIndex(i)), i);
      }
   }

   bool IsSceneInBuiltSettings(string sceneName)
   {
      if (_editorSceneBuildList.ContainsKey(sceneName))
      {
         return true;
      }

      return false;
   }

   private void RefreshLoadingScreen()
   {
      // The seasonal loading screen replaces _loadingScreenView once, the first time a season is
      // active during a non-first load; later loads reuse it.
      if (SeasonalEventManager.Instance.IsSeasonActive && !_usingSeasonalLoadingScreen)
      {
         _usingSeasonalLoadingScreen = true;
         GameObject replacementLoadingScreen = SeasonalEventManager.Instance.GetReplacementPrefab(_loadingScreenPrefab.gameObject);
         
         _loadingScreenView = Instantiate(replacementLoadingScreen.GetComponent<LoadingScreenView>(), _canvas.transform);
         _loadingScreenView.Setup(OnLoadingScreenDown, StartNewPlayArea);
      }
   }
}

/*
 * Runs a list of ITask setup steps strictly one after another before a play area becomes active.
 * Each task's completion callback starts the next one. After the last, HandleSetupComplete calls
 * _onAreaLoaded and sets _areaActive, and only then does Update forward to UpdateArea. Areas are
 * loaded through LoadArea, which passes in the model, controller and loading screen. They can also
 * run standalone when PersistanceSystem is not initialised, using a bootstrap that queues the
 * adopted moshling's bundle. The loading screen is optional and receives the task count, per-task
 * completion and progress.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public abstract class AbstractPlayAreaInterface : AbstractEnvironmentInterface {
    private List<ITask> _setupTasks = new List<ITask>();
    protected LoadingScreenView _loadingScreenView;
    protected Action _onAreaLoaded;
    protected bool _areaActive;
    protected bool _useStandAloneBootstrap = true;
    protected GameModel _gameModel;
    protected GameController _gameController;
    private int _setupTaskIndex = 0;
    protected StandAloneBootStrap _standAloneBootstrap;
    protected object[] _sceneParams;
    private ITask _currentTasks;

    /// <summary>
    /// Standalone exactly when PersistanceSystem has not been initialised.
    /// </summary>
    public bool runInStandaloneMode { get { return !PersistanceSystem.initialised; } }

    public virtual void Start() {
        if (runInStandaloneMode && _useStandAloneBootstrap == true) {
            UseStandAloneBootstrap();
        }
    }

    public virtual void SetupStandaloneParams()
    {
    }

    protected void UseStandAloneBootstrap() {
        GameObject standAloneBootstrapGO = new GameObject("[StandAloneBootStrap]");
        _standAloneBootstrap = standAloneBootstrapGO.AddComponent<StandAloneBootStrap>();
        _standAloneBootstrap.Setup(OnStandAloneBootStrapSetupCompleted);
    }

    private void OnStandAloneBootStrapSetupCompleted() {
        _gameModel = _standAloneBootstrap.GameModel;
        _onAreaLoaded = OnStandAloneonAreaLoaded;
        // Queues the adopted moshling's bundle; the completion callback is set above so that
        // HandleLoadComplete runs when setup finishes.
        AddSetupTask(new BundleDownloadTask(_gameModel, new AssetBundleRequester(AssetBundleType.MOSHLING, _gameModel.MoshlingLibrary.GetAdoptedMoshling().moshlingInfo.filename)));
        SetupArea();
    }

    private void OnStandAloneonAreaLoaded() {
        HandleLoadComplete();
    }

    protected virtual void Update() {
        if(_areaActive == true) {
            UpdateArea();
        }
    }

    protected virtual void HandleSetupComplete() {
        Debug.Log("[AbstractPlayAreaInterface] HandleSetupComplete");
        if(_loadingScreenView != null) {
            _loadingScreenView.LoadingTaskFinished();
        }
        // The callback runs before _areaActive is set, so UpdateArea cannot run ahead of it.
        _onAreaLoaded(); 

        _areaActive = true;
    }

    protected void Load(Action onAreaLoaded) {
        _onAreaLoaded = onAreaLoaded;
        SetupArea();
    }

    public virtual void LoadArea(Action onAreaLoaded, GameModel gameModel, GameController gameController, object[] sceneParams, LoadingScreenView loadingScreenView) {
        _loadingScreenView = loadingScreenView;
        _gameModel = gameModel;
        _gameController = gameController;
        _sceneParams = sceneParams;
        Load(onAreaLoaded);
    }

    protected void AddSetupTask(ITask task) {
        _setupTasks.Add(task);
    }

    // the areas the map leads to: the bundles of the moshlings they show, the eggs hidden at their spots
    protected void AddMoshlingBundleTasks(List<int> moshlingIDs) {
        // Queues one bundle download per ID, resolved through MoshlingLibrary. _gameModel must
        // already be set, by LoadArea or the bootstrap.
        for (int i = 0; i < moshlingIDs.Count; i++) {
            AddSetupTask(new BundleDownloadTask(_gameModel, new AssetBundleRequester(AssetBundleType.MOSHLING, _gameModel.MoshlingLibrary.GetMoshlingInfo(moshlingIDs[i]).filename)));
        }
    }

    protected void SetupHiddenEggs(HiddenEggView[] hiddenEggViews) {
        for (int i = 0; i < hiddenEggViews.Length; i++) {
            // Needs _gameController, which only LoadArea sets.
            hiddenEggViews[i].Setup(_gameModel.HiddenEggsModel, _gameController.GetPopUpConstantRatioCanvas());
        }
    }

    public virtual void SetupArea() {
        Debug.LogWarning("[AbstractPlayAreaInterface] SetupArea");
        // An OffLineTask is appended on every call, so the list holds at least one task and setup
        // always finishes through OnSetupTasksCompleted.
        AddSetupTask(new OffLineTask ());
        if(_loadingScreenView != null) {
            _loadingScreenView.InitProgress("Rounding up Moshlings", _setupTasks.Count, OnSetupTasksCompletedProgress, false);
        }
        _setupTaskIndex = 0;
        if(_setupTasks.Count > 0) {
            ProcessSetupTasks();
        } else {
            HandleSetupComplete();
        }
    }

    protected void ProcessSetupTasks() {
        _currentTasks = _setupTasks[_setupTaskIndex];
        // The index advances before RunTask, so a task that completes synchronously already sees
        // the next position. With 3 tasks the index goes 1, 2, 3, and 3 == Count ends the queue.
        _setupTaskIndex++;
        _currentTasks.RunTask(OnSetupTasksCompleted);
    }

    protected void OnSetupTasksCompleted() {
        if(_loadingScreenView != null) {
            _loadingScreenView.AddTaskCompleted();
        }
        if(_setupTaskIndex < _setupTasks.Count) {
            ProcessSetupTasks();
        } else {
            HandleSetupComplete();
        }
    }

    private void OnSetupTasksCompletedProgress() {
        if(_currentTasks != null) {
            // Reports the progress of the task currently running, not of the whole queue.
            float progress = _currentTasks.GetTaskProgress();
            _loadingScreenView.UpdateProgressAmount(progress);
        } 
    }

    /// <summary>
    /// Overridable hooks: HandleLoadComplete runs after standalone setup, and UpdateArea runs each
    /// frame while the area is active.
    /// </summary>
    public virtual void HandleLoadComplete() {}
    public virtual void UpdateArea() {}
    public abstract void StartArea();
    public abstract void DisposeArea();
}

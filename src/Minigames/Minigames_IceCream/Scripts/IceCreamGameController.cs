/*
 * Runs the ice cream minigame by wiring a shared IngredientDragHandler to the spawners and cone
 * view, building a pool of moshling customers after loading, and then, while a level is active,
 * driving dragging, customer spawning and the round timer from UpdateArea. Levels flow intro popup
 * → SetupLevel → start popup → HandleLevelStart → play → HandleLevelEnd → complete popup
 * (LoadNextLevel) or failed popup (SetupLevel again). Customers move between _customerPool
 * (inactive, parented to this object) and _activeCustomers (parented to a target slot), and a slot
 * with no children counts as free. Scoring happens in HandleIceCreamGivenToCustomer, which the
 * drag handler calls whenever a cone is handed over.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class IceCreamGameController : AbstractMinigameInterface
{
    #region public Vars

    [SerializeField] private IceCreamAssetManager _assetManager;
    [SerializeField] private IngredientSpawner[] _ingredientSpawners;
    [SerializeField] private IceCreamConeView _iceCreamView;
    [SerializeField] private IceCreamOrder _orderPrefab;
    [SerializeField] private Transform[] _customerTargets;
    [SerializeField] private IceCreamTimerView _roundTimerView;
    [SerializeField] private Text _scoreLabel;
    [SerializeField] private Button _exitButton;
    [SerializeField] private IceCreamPopUp _gameIntroPopUp;
    [SerializeField] private IceCreamPopUp _levelStartPopUp;
    [SerializeField] private IceCreamPopUp _levelCompletePopUp;
    [SerializeField] private IceCreamPopUp _levelFailedPopUp;
    [SerializeField] private IceCreamPopUp _gameCompletePopUp;
    [SerializeField] private IceCreamDifficultyConfig[] _levelConfigs;
    [SerializeField] private CustomFeedbackIcon[] _customerFeedbackAnimations;
    [SerializeField] private BoxCollider2D _tutorialCollider;
    [SerializeField] private IceCreamTutorialView _iceCreamTutorialView;
    [SerializeField] private Button _tutorialButton;
    #endregion

    #region private Vars

    /// <summary>
    /// Number of moshling bundles requested and customers built: the player's favourite plus
    /// MOSHLING_POOL_SIZE - 1 drawn from _moshlingsToShow.
    /// </summary>
    private const int MOSHLING_POOL_SIZE = 6;

    /// <summary>
    /// Counts UpdateArea calls since the last spawn attempt, so customerSpawnTime is in frames, not
    /// seconds.
    /// </summary>
    private int _spawnCounter;
    private List<IceCreamCustomer> _customerPool = new List<IceCreamCustomer>();
    private List<IceCreamCustomer> _activeCustomers = new List<IceCreamCustomer>();

    /// <summary>
    /// One-based: level 1 reads _levelConfigs[0].
    /// </summary>
    private int _levelID = 1;
    /// <summary>
    /// Seconds left in the round, reduced by Time.deltaTime each active frame.
    /// </summary>
    private float _roundTime;
    /// <summary>
    /// Gates UpdateArea and spawning, and lets HandleLevelEnd run only once per level.
    /// </summary>
    private bool _levelActive;
    private IceCreamDifficultyConfig _levelConfig;
    private int _levelScore;
    /// <summary>
    /// Sum of roxForComplete over levels won in this run, shown on the game-complete popup and
    /// cleared by HandleReplayGame.
    /// </summary>
    private int _runningRoxTotal;
    
    private MoshlingModel _playerMoshling;
    private IngredientDragHandler _dragHandler;

    /// <summary>
    /// Ids whose bundles are queued in SetupArea; ChooseRandomMoshling removes each id it returns,
    /// so the pooled customers don't repeat these ids.
    /// </summary>
    private List<int> _moshlingsToShow;
    #endregion

    #region Setup

    /// <summary>
    /// Standalone entry: initialises persistence under its own key, builds a fresh GameModel and
    /// unlocks a moshling through the library.
    /// </summary>
    public override void SetupStandaloneParams()
    {
        PersistanceSystem.Init("ice-cream-game-standalone");
        PersistanceSystem.LoadAllData();
        _gameModel = new GameModel();
        _gameModel.MoshlingLibrary.UnlockNewMoshling(87, _gameModel, true);
    }

    public override void SetupArea()
    {
        // Must be created first: the spawners, the cone view and every customer built later in
        // CreateCustomer take this handler.
        _dragHandler = new IngredientDragHandler(_assetManager, _iceCreamView, HandleIceCreamGivenToCustomer);

        for (int i = 0; i < _ingredientSpawners.Length; i++)
        {
            _ingredientSpawners[i].Init(_assetManager, _dragHandler);
        }
        _iceCreamView.Setup(_dragHandler);

        _playerMoshling = _gameModel.MoshlingLibrary.favouriteMoshling;
        _exitButton.onClick.AddListener(OnPausePressed);

        // The intro popup's continue callback is SetupLevel, so the first level only begins once
        // the player dismisses it.
        _gameIntroPopUp.Setup(_playerMoshling, $"{_playerMoshling.moshlingInfo.moshlingName}'s", LocalizationManager.GetText("ui_icecream_name"), SetupLevel);

        _moshlingsToShow = _gameModel.MoshlingLibrary.PickMoshlingsToShow(MOSHLING_POOL_SIZE, true);
            
        for (int i = 0; i < _moshlingsToShow.Count; i++)
        {
            // One download task per chosen moshling, so CreateCustomer can load these moshlings in
            // HandleLoadComplete.
            AddSetupTask(new BundleDownloadTask(_gameModel, new AssetBundleRequester(AssetBundleType.MOSHLING, _gameModel.MoshlingLibrary.GetMoshlingInfo(_moshlingsToShow[i]).filename)));
        }

        base.SetupArea();
    }

    public override void HandleLoadComplete()
    {
        _customerPool = new List<IceCreamCustomer>();
        GenerateCustomerPool();

        var audioClip = AssetBundleLibrary.Instance.LoadSound(AssetBundleType.SCENES, "shared_icecream", "IceCreamMusic");
        EventManager.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.MUSIC, audioClip, 0.5f));
        EventManager.Instance.TriggerEvent(new TutorialEvent("tutorial_minigame_icecream"));
        
        // The tutorial opens automatically only while the content is still locked; unlocking it
        // straight away means later visits skip it, and the tutorial button can still reopen it.
        if (!_gameModel.LockedContentManager.IsUnlocked(LockedContentType.IceCreamGame))
        {
            _iceCreamTutorialView.Show();
            _gameModel.LockedContentManager.UnlockContent(LockedContentType.IceCreamGame);    
        }

        // This listener is removed again in OnExitPressed by RemoveAllListeners.
        _tutorialButton.onClick.AddListener(() =>
        {
            _iceCreamTutorialView.Show();
        });
    }
    
    public override void StartArea()
    {
        // Registered here and removed in DisposeArea, so the device back button acts like the
        // pause button only while the area is running.
        BackButtonManager.Instance.AddReceiver(OnPausePressed);
    }

    public override void DisposeArea()
    {
        BackButtonManager.Instance.RemoveReceiver(OnPausePressed);
        base.DisposeArea();
        Destroy(gameObject);
    }
    #endregion

    #region Customers

    /// <summary>
    /// Takes a random pooled customer, reparents it into slot targetPosition (which makes that
    /// slot's childCount nonzero, so GetAvailablePositions skips it) and marks it active; the pool
    /// must not be empty.
    /// </summary>
    private void GenerateCustomer(int targetPosition, IceCreamDifficultyConfig levelConfig)
    {
        var customer = _customerPool[UnityEngine.Random.Range(0, _customerPool.Count)];
        RemoveCustomerFromPool(customer);
        customer.transform.SetParent(_customerTargets[targetPosition], false);
        _activeCustomers.Add(customer);
        customer.Activate(levelConfig, targetPosition);
    }
    #endregion

    /// <summary>
    /// The drag handler gets the first claim on input each frame; the cone view and customers only
    /// see input when UpdateDragging reports that nothing is being dragged.
    /// </summary>
    public override void UpdateArea()
    {
        if (!_levelActive) return;
        //Dragging
        if (!_dragHandler.UpdateDragging())
        {
            _iceCreamView.UpdateDragging();

            for (int i = _activeCustomers.Count - 1; i >= 0; i--)
            {
                _activeCustomers[i].HandleInput();
            }
        } 
         //Spawning
         if (_spawnCounter++ >= _levelConfig.customerSpawnTime && CanGenerateCustomers())
         {
             var availablePositions = GetAvailablePositions();
             if (availablePositions.Count > 0)
             {
                 GenerateCustomer(availablePositions.RandomValue(), _levelConfig);
             }

             // Reset even when no slot was free, so the next attempt waits a full
             // customerSpawnTime again.
             _spawnCounter = 0;
         }
         //End Level
         UpdateRoundTime();
    }

    /// <summary>
    /// Picks and removes an id, so successive calls return different moshlings; _moshlingsToShow
    /// must not be empty.
    /// </summary>
    private MoshlingInfo ChooseRandomMoshling()
    {
        var index = _moshlingsToShow[UnityEngine.Random.Range(0, _moshlingsToShow.Count)]; //just gets a random moshling.
        _moshlingsToShow.Remove(index);
        return _gameModel.MoshlingLibrary.GetMoshlingInfo(index);
    }

    private List<int> GetAvailablePositions()
    {
        List<int> availablePositions = new List<int>();
        for (int i = 0; i < _customerTargets.Length; i++)
        {
            if (_customerTargets[i].childCount == 0)
            {
                availablePositions.Add(i);
            }
        }
        return availablePositions;
    }

    /// <summary>
    /// Release callback for the drag handler. It returns true when a customer is under the mouse;
    /// the handler then resets the cone, while false leaves the built cone on the counter. Any
    /// customer hit leaves the shop and is dropped from _activeCustomers, whether the order was
    /// right or wrong.
    /// </summary>
    private bool HandleIceCreamGivenToCustomer(IceCreamConeModel draggedIceCreamModel)
    {
        //Check customers and remove
        var customer = GetCustomerAtMouse();
        bool validTarget = false;
        if (customer != null)
        {
            customer.ExitShop();
            if (customer.IsCorrectOrder(draggedIceCreamModel))
            {
                _customerFeedbackAnimations[customer.TargetPosition].PlayHappy();

                // Clamped to the target: with targetScore 5, a correct fifth cone gives 5/5 and
                // ends the level, and the label never shows 6/5.
                _levelScore = Mathf.Min(_levelScore + 1, _levelConfig.targetScore);
                UpdateScoreView();
                if (_levelScore >= _levelConfig.targetScore)
                {
                    // HandleLevelEnd clears _levelActive here, so the spawn step and
                    // UpdateRoundTime later in the same UpdateArea do nothing more for this level.
                    HandleLevelEnd();
                }

                var audioClip = AssetBundleLibrary.Instance.LoadSound(AssetBundleType.SCENES, "shared_icecream", "Correct");
                EventManager.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, audioClip));
            }
            else
            {
                PlayFailedOrderAnimation(customer);
            }

            _activeCustomers.Remove(customer);
            validTarget = true;
        }

        return validTarget;
    }

    private void PlayFailedOrderAnimation(IceCreamCustomer customer)
    {
        _customerFeedbackAnimations[customer.TargetPosition].PlayAngry();
        var audioClip = AssetBundleLibrary.Instance.LoadSound(AssetBundleType.SCENES, "shared_icecream", "Wrong");
        EventManager.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, audioClip));
    }

    /// <summary>
    /// Returns the first active customer, in list order, whose object contains the mouse position,
    /// or null when there is none.
    /// </summary>
    public IceCreamCustomer GetCustomerAtMouse()
    {
        var mousePosition = Input.mousePosition;
        for (int i = 0; i < _activeCustomers.Count; i++)
        {
            if (AppUtils.IsPositionOverTarget(mousePosition, _activeCustomers[i].gameObject))
            {
                return _activeCustomers[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Capacity is the smaller of maxCustomers and the slot count: maxCustomers 2 with 3 slots
    /// allows at most 2 active customers.
    /// </summary>
    private bool CanGenerateCustomers()
    {
        var maxCapacity = Mathf.Min(_levelConfig.maxCustomers, _customerTargets.Length);
        return _levelActive && maxCapacity > _activeCustomers.Count;
    }

    #region Level Flow

    /// <summary>
    /// Shared by the first level, a retry (same _levelID) and the next level. Leftover customers
    /// are deactivated before the list is cleared, and the timer, score and spawn counter are
    /// reset. _levelActive stays false until the start popup calls HandleLevelStart, so UpdateArea
    /// idles in between.
    /// </summary>
    private void SetupLevel()
    {
        DeactivateRemainingCustomers();
        _exitButton.interactable = true;
        _levelConfig = _levelConfigs[_levelID - 1];
        _activeCustomers.Clear();
        _roundTime = _levelConfig.levelTime;
        _levelScore = 0;
        _spawnCounter = 0;
        UpdateScoreView();
        ToggleSpawnersForLevel(_levelConfig);

        _levelStartPopUp.Setup(_playerMoshling, string.Format(LocalizationManager.GetText("ui_icecream_day"), _levelID), string.Format(LocalizationManager.GetText("ui_icecream_collect"), _levelConfig.targetScore), HandleLevelStart);
    }

    /// <summary>
    /// Opens the shop and places the first customer immediately in a random slot instead of waiting
    /// for customerSpawnTime.
    /// </summary>
    private void HandleLevelStart()
    {
        _levelActive = true;
        var audioClip = AssetBundleLibrary.Instance.LoadSound(AssetBundleType.SCENES, "shared_icecream", "ShopOpen");
        EventManager.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, audioClip));
        EventManager.Instance.TriggerEvent(new ChangeMusicVolumeEvent(1f, 0.5f));
        Destroy(_tutorialCollider);
        GenerateCustomer(UnityEngine.Random.Range(0, _customerTargets.Length), _levelConfig);
    }

    /// <summary>
    /// Reached either when the score hits the target or when the timer runs out; the _levelActive
    /// guard turns a second call into a no-op, for example when the target is hit on the frame the
    /// timer reaches zero. Dragging is cancelled and the cone cleared before the outcome is chosen.
    /// </summary>
    private void HandleLevelEnd()
    {
        if (!_levelActive) return;

        _exitButton.interactable = false;
        _levelActive = false;
        _roundTimerView.Stop();
        _dragHandler.StopDragging();
        _iceCreamView.ResetView();

        // Success depends only on the score: a timer expiry with the score below target goes to
        // the failed popup, whose retry calls SetupLevel with the same _levelID.
        if (_levelScore >= _levelConfig.targetScore)
        {
            // The level-complete popup, the rox award and the happiness increase all come after a
            // one-second coroutine delay.
            StartCoroutine(ShowLevelCompletePopup(1));
        }
        else
        {
            _levelFailedPopUp.Setup(_playerMoshling, LocalizationManager.GetText("ui_icecream_level_fail_title"), LocalizationManager.GetText("ui_icecream_level_fail_body"), SetupLevel, OnExitPressed);

            var audioClip = AssetBundleLibrary.Instance.LoadSound(AssetBundleType.SCENES, "shared_icecream", "Failed");
            EventManager.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, audioClip));
            EventManager.Instance.TriggerEvent(new MoshlingAudioEvent(MoshlingAudioClipEnum.Groan));
        }
        EventManager.Instance.TriggerEvent(new ChangeMusicVolumeEvent(0.5f, 0.5f));
    }

    private IEnumerator ShowLevelCompletePopup(float delay)
    {
        yield return new WaitForSeconds(delay);
        var roxAward = _levelConfig.roxForComplete;
        // Added before the popup so the game-complete popup can report the total over all levels
        // won.
        _runningRoxTotal += roxAward;
        _levelCompletePopUp.Setup(_playerMoshling, LocalizationManager.GetText("ui_icecream_level_success_title"), string.Format(LocalizationManager.GetText("ui_icecream_level_success_body"), roxAward), LoadNextLevel, OnExitPressed);
            
        var audioClip = AssetBundleLibrary.Instance.LoadSound(AssetBundleType.SCENES, "shared_icecream", "Won");
        EventManager.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, audioClip));

        EventManager.Instance.TriggerEvent(new AwardRoxEvent(roxAward, "IceCreamMG", false, true, null));
        EventManager.Instance.TriggerEvent(new MoshlingAudioEvent(MoshlingAudioClipEnum.Cheer));
        _gameModel.HappinessModel.HappinessIncreased(HappinessIncreaseType.GAMES_COMPLETE, 2);
    }

    /// <summary>
    /// Increments first, then checks for the end: with 3 configs, finishing level 3 makes _levelID
    /// 4 &gt; 3, so the game-complete popup shows instead of loading a level. _levelID stays past
    /// the end until HandleReplayGame sets it back to 1.
    /// </summary>
    private void LoadNextLevel()
    {
        _levelID++;
        if (_levelID > _levelConfigs.Length)
        {
            var bodyText = string.Format(LocalizationManager.GetText("ui_icecream_game_complete_body"), _runningRoxTotal);
            _gameCompletePopUp.Setup(_playerMoshling, LocalizationManager.GetText("ui_icecream_game_complete_title"), bodyText, HandleReplayGame, OnExitPressed);
        }
        else
        {
            SetupLevel();
        }
    }

    private void HandleReplayGame()
    {
        _levelID = 1;
        _runningRoxTotal = 0;
        SetupLevel();
    }

    #endregion

    #region View Updates

    /// <summary>
    /// Passes the fraction of time left to the timer view: levelTime 30 with 12 s left gives 0.4.
    /// On the final frame _roundTime can dip below zero before HandleLevelEnd runs.
    /// </summary>
    private void UpdateRoundTime()
    {
        _roundTime -= Time.deltaTime;
        _roundTimerView.UpdateTimer(_roundTime / _levelConfig.levelTime);
        if (_roundTime <= 0f)
        {
            HandleLevelEnd();
        }
    }

    private void UpdateScoreView()
    {
        _scoreLabel.text = $"{_levelScore}/{_levelConfig.targetScore}";
    }

    /// <summary>
    /// A spawner is enabled when its id is below the count for its type, so ids are zero-based:
    /// iceCreamsAvailable 1 enables only id 0, and saucesAvailable 0 disables every sauce.
    /// </summary>
    private void ToggleSpawnersForLevel(IceCreamDifficultyConfig config)
    {
        for (int i = 0; i < _ingredientSpawners.Length; i++)
        {
            switch (_ingredientSpawners[i].type)
            {
                case IngredientType.ICE_CREAM:
                    _ingredientSpawners[i].SetActive(_ingredientSpawners[i].id < config.iceCreamsAvailable);
                    break;
                case IngredientType.SAUCE:
                    _ingredientSpawners[i].SetActive(_ingredientSpawners[i].id < config.saucesAvailable);
                    break;
                case IngredientType.TOPPING:
                    _ingredientSpawners[i].SetActive(_ingredientSpawners[i].id < config.toppingsAvailable);
                    break;
            }
        }
    }
    #endregion

    #region Button Handlers

    private void OnPausePressed()
    {
        ShowSettings();
    }

    private void OnExitPressed()
    {
        _tutorialButton.onClick.RemoveAllListeners();

        // Returns to "Arcade" unless the scene params carry a second entry, which is then used as
        // the return scene.
        string playerScene = "Arcade";
        if(_sceneParams != null && _sceneParams.Length > 1)
        {
            playerScene = _sceneParams[1] as string;
        }
        
        Singleton<EventManager>.Instance.TriggerEvent(new LoadPlayAreaEvent(playerScene, null));
    }
    #endregion

    #region Pooling

    /// <summary>
    /// The favourite moshling goes in first, then MOSHLING_POOL_SIZE - 1 others from
    /// ChooseRandomMoshling; all start inactive under this transform.
    /// </summary>
    private void GenerateCustomerPool()
    {
        AddCustomerToPool(CreateCustomer(_playerMoshling.moshlingInfo));
        for (int i = 0; i < MOSHLING_POOL_SIZE - 1; i++)
        {
            AddCustomerToPool(CreateCustomer(ChooseRandomMoshling()));
        }
    }

    /// <summary>
    /// Loads the moshling under this transform at 0.85 scale and adds the customer component at
    /// runtime. The customer receives the drag handler's tap handler and AddCustomerToPool as its
    /// way back into the pool.
    /// </summary>
    private IceCreamCustomer CreateCustomer(MoshlingInfo moshlingInfo)
    {
        var moshlingView = MoshlingLoader.Load(moshlingInfo, transform, 0.85f).GetComponent<MoshlingView>();
        moshlingView.Initialise(null);
        
        IceCreamCustomer customer = moshlingView.gameObject.AddComponent<IceCreamCustomer>();
        customer.Setup(_assetManager, _orderPrefab, _dragHandler.HandleCustomerTapped, AddCustomerToPool);
        return customer;
    }

    /// <summary>
    /// Leaving the pool activates the object; GenerateCustomer then reparents it into a slot.
    /// </summary>
    private void RemoveCustomerFromPool(IceCreamCustomer customer)
    {
        _customerPool.Remove(customer);
        customer.gameObject.SetActive(true);
    }

    /// <summary>
    /// Reparenting to the controller empties the customer's slot, so GetAvailablePositions treats
    /// it as free again.
    /// </summary>
    private void AddCustomerToPool(IceCreamCustomer customer)
    {
        _customerPool.Add(customer);
        customer.gameObject.SetActive(false);
        customer.transform.SetParent(transform, false);
    }

    /// <summary>
    /// Calls Deactivate on each active customer; the list itself is cleared afterwards by
    /// SetupLevel, not here.
    /// </summary>
    private void DeactivateRemainingCustomers()
    {
        //Add Customers back to pool
        for (int i = 0; i < _activeCustomers.Count; i++)
        {
            _activeCustomers[i].Deactivate();
        }
    }
    #endregion
}

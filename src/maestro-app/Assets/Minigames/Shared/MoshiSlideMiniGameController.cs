/*
 * Runs the moshi slide arcade screen. During setup it queues bundle downloads for the favourite
 * moshling and for one other owned moshling picked at random, and it connects the pause button and
 * the back button to the settings view. When loading finishes it shows an active seasonal picture
 * or a moshling picture and starts the music. One of the public Start*Game methods then configures
 * the chosen tile game on the shared tile object and picks a random difficulty, which also sets
 * the reward. The scramble starts after a short delay. Winning raises happiness, shows the
 * complete view, then awards rox and returns to the Arcade, while losing the memory game shows the
 * lose view.
 */
using UnityEngine;
using UnityEngine.UI;

public class MoshiSlideMiniGameController : AbstractMinigameInterface
{
    /// <summary>
    /// Bounds for RandomDifficulty(). Unity's integer Random.Range excludes the maximum, so the
    /// scramble count is 10 to 24.
    /// </summary>
    private const int MIN_TOTAL_SCRAMBLE_MOVE = 10;
    private const int MAX_TOTAL_SCRAMBLE_MOVE = 25;

    [SerializeField] private GameObject _blackOverlay = null;
    [SerializeField] private GameObject _tileGameObject = null;
    [SerializeField] private MoshiesTextureRenderer _moshiesTextureRenderer = null;
    [SerializeField] private FullImageTextureRenderer _fullImageTextureRenderer = null;
    [SerializeField] private EggMatchCompleteView _completeView = null;
    [SerializeField] private SlideGameLostView _loseView = null;
    [SerializeField] private Button _pauseButton = null;
    [SerializeField] private AudioClip _bgmSound = null;
    [SerializeField] private AudioClip _winSound = null;

    private SlidingPuzzleMinigame _slideMinigame;
    private SwapPuzzleMinigame _swapMinigame;
    private MemoryPuzzleMinigame _memoryMinigame;
    /// <summary>
    /// The game started by the last Start*Game call. DelayScramble, HandleScrambleComplete and
    /// DisposeArea act on it, and it stays null if no game was started.
    /// </summary>
    private TilesMinigame _chosenMinigame;

    /// <summary>
    /// Reward shown in the complete view and paid out by PlayCurrencyAnimation. RandomDifficulty
    /// sets it to four per scramble move, and StartMemoryGame halves it.
    /// </summary>
    private int _roxEarned;
    private int _totalScrambleMove;

    /// <summary>
    /// Set only when a season is active and supplies a texture; otherwise the moshling picture is
    /// used.
    /// </summary>
    private bool useSpecialImage = false;
    private MoshlingInfo _randomMoshling;

    public override void SetupArea()
    {
        AddSetupTask(new BundleDownloadTask(_gameModel, new AssetBundleRequester(AssetBundleType.MOSHLING, _gameModel.MoshlingLibrary.favouriteMoshling.moshlingInfo.filename)));
        DownloadRandomMoshlingForMoshiSlide();
        _pauseButton.onClick.AddListener(HandlePausePressed);
        // The pause button and the back button both open settings; RemoveListeners undoes both
        // registrations.
        BackButtonManager.Instance.AddReceiver(HandlePausePressed);

        base.SetupArea();
    }

    private void DownloadRandomMoshlingForMoshiSlide()
    {
        _randomMoshling = GetRandomMoshlingInfo(_gameModel.MoshlingLibrary);
        Debug.Log("[MoshiSlideMiniGameController] DownloadRandomMoshlingForMoshiSlide : " + _randomMoshling.moshlingID);
        AddSetupTask(new BundleDownloadTask(_gameModel, new AssetBundleRequester(AssetBundleType.MOSHLING, _randomMoshling.filename)));
    }

    private MoshlingInfo GetRandomMoshlingInfo(MoshlingLibrary moshlingLibrary)
    {
        // The favourite is removed so the picture shows a different moshling when one is owned;
        // with no other owned moshling the favourite itself is returned.
        var obtainedMoshlings = moshlingLibrary.GetObtainedMoshlings(true);
        MoshlingModel favMoshling = moshlingLibrary.favouriteMoshling;
        obtainedMoshlings.Remove(favMoshling);

        if (obtainedMoshlings.Count == 0)
        {
            return favMoshling.moshlingInfo;
        }

        // Random.Range with integers excludes the upper bound, so the index always falls inside
        // the list.
        return  obtainedMoshlings[Random.Range(0, obtainedMoshlings.Count)].moshlingInfo;
    }

    public override void HandleLoadComplete()
    {
        Texture seasonalImage = null;
        
        if (SeasonalEventManager.Instance.IsSeasonActive)
        {
            seasonalImage = SeasonalEventManager.Instance.GetMoshiSlideTexture();
            useSpecialImage = seasonalImage != null;
        }

        // Only one of the two renderers stays active, and the other one's GameObject is switched
        // off.
        if (useSpecialImage)
        {
            _moshiesTextureRenderer.gameObject.SetActive(false);
            _fullImageTextureRenderer.Setup(seasonalImage);
        }
        else
        {
            _fullImageTextureRenderer.gameObject.SetActive(false);
            _moshiesTextureRenderer.Setup(_gameModel.MoshlingLibrary, _randomMoshling);
        }
        
        Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.MUSIC, _bgmSound, 0.3f));
    }




    /// <summary>
    /// For example, Random.Range(10, 25) returning 18 gives 18 scramble moves and 18 * 4 = 72 rox.
    /// </summary>
    private int RandomDifficulty()
    {
        _totalScrambleMove = Random.Range(MIN_TOTAL_SCRAMBLE_MOVE, MAX_TOTAL_SCRAMBLE_MOVE);
        _roxEarned = _totalScrambleMove * 4;
        Debug.Log("totalScrambleMove : " +_totalScrambleMove);

        return _totalScrambleMove;
    }

    /// <summary>
    /// The memory game calls this with (5, 8), which gives 5 to 7 moves and 20 to 28 rox before
    /// StartMemoryGame halves the reward.
    /// </summary>
    private int RandomDifficulty(int min, int max)
    {
        _totalScrambleMove = Random.Range(min, max);
        _roxEarned = _totalScrambleMove * 4;
        Debug.Log("totalScrambleMove : " +_totalScrambleMove);

        return _totalScrambleMove;
    }

    /// <summary>
    /// Passed to each tile game's Setup as its setup-finished callback.
    /// </summary>
    private void OnMiniGameSetupCompleted()
    {
        HandleSetupComplete();
    }

    /// <summary>
    /// Does nothing; play begins through the Start*Game methods.
    /// </summary>
    public override void StartArea()
    {
    }

    public void StartSlideGame(int gridSize)
    {
        _blackOverlay.SetActive(false);

        _slideMinigame = _tileGameObject.GetComponent<SlidingPuzzleMinigame>();
        _slideMinigame.Setup(RandomDifficulty(), gridSize, OnMiniGameCompleted, OnMiniGameSetupCompleted);

        _chosenMinigame = _slideMinigame;

        // DelayScramble runs the scramble 0.6 seconds later and relies on _chosenMinigame, which
        // is set on the line above.
        StartCoroutine(DelayScramble());
    }

    public void StartSwapGame(int gridSize)
    {
        _blackOverlay.SetActive(false);

        _swapMinigame = _tileGameObject.GetComponent<SwapPuzzleMinigame>();
        _swapMinigame.Setup(RandomDifficulty(), gridSize, OnMiniGameCompleted, OnMiniGameSetupCompleted);

        _chosenMinigame = _swapMinigame;

        StartCoroutine(DelayScramble());
    }

    public void StartMemoryGame(int gridSize)
    {
        _blackOverlay.SetActive(false);

        _memoryMinigame = _tileGameObject.GetComponent<MemoryPuzzleMinigame>();
        _memoryMinigame.Setup(RandomDifficulty(5,8), gridSize, OnMiniGameCompleted, OnMiniGameFailed, OnMiniGameSetupCompleted);
        // Must come after RandomDifficulty has set _roxEarned. With 7 moves the reward becomes 28
        // / 2 = 14.
        _roxEarned /= 2;
        _chosenMinigame = _memoryMinigame;

        StartCoroutine(DelayScramble());
    }

    private System.Collections.IEnumerator DelayScramble()
    {
        yield return new WaitForSeconds(0.6f);
        // Clicks are enabled only once the scramble reports completion, in HandleScrambleComplete.
        _chosenMinigame.ScramblePuzzle(HandleScrambleComplete);
    }

    private void HandleScrambleComplete()
    {
        Singleton<EventManager>.Instance.TriggerEvent(new TutorialEvent("tutorial_minigame_moshislide"));
        _chosenMinigame.EnableClicks();
    }

    private void HandlePausePressed()
    {
        ShowSettings();
    }

    private void OnMiniGameCompleted()
    {
        // The pause and back listeners are dropped first, and then the back button is registered
        // again to close the complete view. Pressing back on the result therefore closes it and
        // does not open settings.
        RemoveListeners();
        BoostMoshlingHappiness();
        Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _winSound, 1f));
        BackButtonManager.Instance.AddReceiver(HandleCompleteViewClosed);
        _completeView.Setup(_roxEarned, HandleCompleteViewClosed);
    }

    private void OnMiniGameFailed()
    {
        RemoveListeners();

        // OK reloads the MoshiSlide area and cancel goes to the Arcade; neither path awards rox or
        // happiness.
        _loseView.Setup(() => { Singleton<EventManager>.Instance.TriggerEvent(new LoadPlayAreaEvent("MoshiSlide", null)); },
                        () => { Singleton<EventManager>.Instance.TriggerEvent(new LoadPlayAreaEvent("Arcade", null)); });
    }

    private void BoostMoshlingHappiness()
    {
        // Tiers by scramble count: above 20 gives 5, 16 to 20 gives 2, and anything lower gives 1.
        // For example, 18 moves gives 2, and the memory game's 5 to 7 moves always give 1.
        var happinessAmount = 1;
        if (_totalScrambleMove > 20)
        {
            happinessAmount = 5;
        }
        else if (_totalScrambleMove > 15)
        {
            happinessAmount = 2;
        }
        _gameModel.HappinessModel.HappinessIncreased(HappinessIncreaseType.GAMES_COMPLETE, happinessAmount);
    }

    private void HandleCompleteViewClosed()
    {
        // Removing this receiver first stops a second back press from running the close again.
        BackButtonManager.Instance.RemoveReceiver(HandleCompleteViewClosed);
        _completeView.gameObject.SetActive(false);
        _blackOverlay.SetActive(true);

        PlayCurrencyAnimation();
    }

    private void PlayCurrencyAnimation()
    {
        // When the award event's callback runs, the music volume changes and the Arcade area is
        // loaded.
        Singleton<EventManager>.Instance.TriggerEvent(new AwardRoxEvent(_roxEarned, "MoshiSlideMG", true, true, () =>
        {
            Singleton<EventManager>.Instance.TriggerEvent(new ChangeMusicVolumeEvent(0.1f, 0.5f));
            Singleton<EventManager>.Instance.TriggerEvent(new LoadPlayAreaEvent("Arcade", null));
        }));
    }

    public override void DisposeArea()
    {
        RemoveListeners();

        // Null when no Start*Game method ran before the area was disposed.
        if (_chosenMinigame != null)
        {
            _chosenMinigame.Dispose();
        }

        base.DisposeArea();
        Destroy(gameObject);
    }

    private void RemoveListeners()
    {
        // RemoveAllListeners clears every listener on the pause button, not only
        // HandlePausePressed.
        _pauseButton.onClick.RemoveAllListeners();
        BackButtonManager.Instance.RemoveReceiver(HandlePausePressed);
    }
}

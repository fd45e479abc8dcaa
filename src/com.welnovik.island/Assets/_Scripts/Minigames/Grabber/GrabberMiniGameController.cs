/*
 * Drives the egg grabber minigame area. SetupArea creates two eggs and sets up the game and the
 * tutorial egg, and StartArea wires the go, pause and back buttons. UpdateArea either waits for a
 * tap to close the tutorial or passes the frame to the game. Closing the tutorial hands the eggs
 * to StartGame and fades the overlay out. When the claw wins an egg, OnEggFound records the
 * choice, sends an analytics event, builds the prize egg and plays the celebration.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using DG.Tweening;

public class GrabberMiniGameController : AbstractMinigameInterface
{
    /// <summary>
    /// With a threshold of 0, hard mode applies once the player has obtained at least one moshling.
    /// </summary>
    private const int MOSHLINGS_NEEDED_FOR_HARD_MODE = 0;

    [SerializeField]
    private GameObject _tutorialGroup;
    [SerializeField]
    private Image _fadeOverlay;
    [SerializeField]
    private Button _goButton;
    [SerializeField]
    private Button _pauseButton;
    [SerializeField]
    private GrabberMiniGame _grabberMiniGame;
    [SerializeField]
    private EggHuntCelebration _celebration;
    [SerializeField]
    private Canvas _canvas;
    [SerializeField]
    private AudioClip _bgmSound;

    private GameObject _tutorialInstance;
    private bool _tutorialCanBeDismissed;
    private GameObject _eggHolder;

    public override void SetupStandaloneParams()
    {
        PersistanceSystem.Init("standalone");
		PersistanceSystem.LoadAllData();
		_gameModel = new GameModel();
    }

    public override void SetupArea()
    {
        // The count of 2 matches PlaceEggs, which reads the first two entries of the list passed
        // to StartGame.
        _gameModel.EggInventory.GenerateMoshlingEggs(2, true);
        bool hardMode = _gameModel.MoshlingLibrary.GetMoshlingsObtainedAmount() > MOSHLINGS_NEEDED_FOR_HARD_MODE;
        
        _grabberMiniGame.Setup(HandleSetupComplete, OnEggFound, hardMode);

        _canvas.worldCamera = Camera.main;
        GameObject prizeEggPrefab = Singleton<AssetBundleLibrary>.Instance.LoadEgg(_gameModel.EggInventory.potentialMoshlingEgg.eggSpritePath);
        _tutorialInstance = Instantiate(prizeEggPrefab);
        _tutorialInstance.GetComponent<EggView>().SetLayer("Foreground");
        int eggColorIndex = _gameModel.EggInventory.potentialMoshlingEgg.eggColorIndex;
        
        // The celebration first gets the tutorial egg; LoadPrizeEgg later sets it up again with a
        // new egg instance.
        _celebration.Setup(_tutorialInstance, eggColorIndex);
    }

    public override void HandleLoadComplete() {
        Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.MUSIC, _bgmSound, 0.3f));
        Singleton<EventManager>.Instance.TriggerEvent(new TutorialEvent("tutorial_minigame_crane"));
    }

    public override void StartArea()
    {
        // Both handlers are registered with the back button; HandleTutorialDismissed removes its
        // own receiver when it runs, and DisposeArea removes both.
        BackButtonManager.Instance.AddReceiver(HandleTutorialDismissed);
        _goButton.onClick.AddListener(HandleTutorialDismissed);

        _pauseButton.onClick.AddListener(OnPausePressed);
        BackButtonManager.Instance.AddReceiver(OnPausePressed);
        StartCoroutine(TutorialPause());
    }

    public override void DisposeArea()
    {
        BackButtonManager.Instance.RemoveReceiver(OnPausePressed);
        BackButtonManager.Instance.RemoveReceiver(HandleTutorialDismissed);
        base.DisposeArea();
        Destroy(gameObject);
    }

    public override void UpdateArea()
    {
        // Before TutorialPause sets the flag the game update still runs, but it does nothing until
        // the egg sequence sets _gameActive.
        if(_tutorialCanBeDismissed)
        {
            //on click or tap, prompt them to grab their minigame item!
            if(Input.GetMouseButtonUp(0))
            {
                HandleTutorialDismissed();
            }
        }
        else
        {
            //play the game
            _grabberMiniGame.UpdateGame();
        }
    }

    private void HandleTutorialDismissed()
    {
        _tutorialGroup.SetActive(false);
        _tutorialInstance.SetActive(false);
        _grabberMiniGame.StartGame(_gameModel.EggInventory.temporaryMoshlingEggs);
        // Clearing the flag makes UpdateArea pass frames to the game instead of waiting for a tap.
        _tutorialCanBeDismissed = false;

        _fadeOverlay.gameObject.SetActive(true);
        _fadeOverlay.DOFade(0, 0.5f).OnComplete(() =>
        {
            _fadeOverlay.gameObject.SetActive(false);
        });
        BackButtonManager.Instance.RemoveReceiver(HandleTutorialDismissed);
    }

    //avoiding tutorial being dismissed immediately the prompt shows, pause
    IEnumerator TutorialPause()
    {
        yield return new WaitForSeconds(1.5f);
        // Tap dismissal is only enabled if the tutorial was not already closed during the wait,
        // for example by the go button.
        if(_tutorialGroup.activeSelf)
        {
            _tutorialCanBeDismissed = true;
        }
    }

    private void OnEggFound(int eggIndex, GameObject eggHolder)
    {
        // Whole seconds since the scene loaded, used as the minigame duration.
        float total = Mathf.RoundToInt(Time.timeSinceLevelLoad);
        Singleton<EventManager>.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.MINIGAME_COMPLETED, new System.Collections.Generic.Dictionary<string, object>{{"game-name", "EggGrab"}, {"duration-in-seconds", total}}, total));

        // Runs before LoadPrizeEgg, which builds the egg from EggInventory.potentialMoshlingEgg.
        _gameModel.EggInventory.ChooseTemporaryMoshlingEgg(eggIndex);
        _eggHolder = eggHolder;
        LoadPrizeEgg();
        // Shown, then punch-scaled by 2.5 over half a second; the celebration starts when the
        // punch ends.
        _eggHolder.SetActive(true);
        //play a juice here!
        _eggHolder.transform.DOPunchScale(Vector3.one * 2.5f, 0.5f, 10, 1f)
        .OnComplete(() =>
        {
            _celebration.gameObject.SetActive(true);
            _celebration.EggFound();
        });
    }

    private void LoadPrizeEgg()
    {
        GameObject prizeEggPrefab = Singleton<AssetBundleLibrary>.Instance.LoadEgg(_gameModel.EggInventory.potentialMoshlingEgg.eggSpritePath);
        int eggColorIndex = _gameModel.EggInventory.potentialMoshlingEgg.eggColorIndex;
        
        GameObject prizeEgg = Instantiate(prizeEggPrefab);
        prizeEgg.GetComponent<EggView>().SetColor(eggColorIndex);
        prizeEgg.transform.SetParent(_eggHolder.transform, false);
        
        // A second instance is created hidden for the celebration, separate from the one placed in
        // the egg holder.
        GameObject eggCelebrationEffect = (GameObject) Instantiate(prizeEggPrefab);
        eggCelebrationEffect.SetActive(false);
        _celebration.Setup(eggCelebrationEffect, eggColorIndex);
    }

    private void OnPausePressed(){
        ShowSettings();
    }
}

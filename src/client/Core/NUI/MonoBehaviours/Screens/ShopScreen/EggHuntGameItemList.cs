/*
 * Runs the egg slide minigame within the area lifecycle of AbstractMinigameInterface. SetupArea
 * generates one moshling egg and builds two instances of it: one parented into the texture
 * renderer, and one shown in the tutorial and handed to the celebration. StartArea shows the
 * tutorial message after half a second and, a second later, lets a mouse release dismiss it; the
 * go button or device back dismisses it too. Dismissing fades the overlay out, scrambles the
 * puzzle after 0.5 s and only then enables tile clicks. Finding the egg sends a play-duration
 * analytic and starts the celebration.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class EggSlideMiniGameController : AbstractMinigameInterface {

    /// <summary>
    /// Scramble move count passed to the puzzle together with a grid size of 3.
    /// </summary>
    private const int TOTAL_SCRAMBLE_MOVE = 6;

    [SerializeField]
    private GameObject _tutorialGroup;

    [SerializeField]
    private Image _fadeOverlay;

    [SerializeField]
    private EggHuntCelebration _celebration;

    [SerializeField]
    private Button _goButton;

    [SerializeField]
    private Button _backButton;

    [SerializeField]
    private AudioClip _bgmSound;

    [SerializeField]
    private SlidingPuzzleMinigame _eggSlideMinigame;

    [SerializeField]
    private EggTextureRenderer _eggTextureRenderer;

    private GameObject _tutorialInstance;

    /// <summary>
    /// True only between the end of TutorialPause and dismissal; UpdateArea checks it for tap
    /// dismissal.
    /// </summary>
    private bool _tutorialCanBeDismissed;

    public override void SetupArea() {
        _gameModel.EggInventory.GenerateMoshlingEggs(1, true);
        _eggTextureRenderer.Setup(CreateEgg());

        _eggSlideMinigame.Setup(TOTAL_SCRAMBLE_MOVE, 3, OnEggFound, OnMiniGameSetupCompleted);
        _goButton.onClick.AddListener(HandleTutorialDismissed);
        _backButton.onClick.AddListener(HandlePausePressed);
        // Both handlers go to the back button; the tutorial handler is removed on dismissal and
        // both are removed in DisposeArea.
        BackButtonManager.Instance.AddReceiver(HandlePausePressed);
        BackButtonManager.Instance.AddReceiver(HandleTutorialDismissed);

        // A second egg instance, separate from the one in the texture renderer, used for the
        // tutorial and the celebration.
        _tutorialInstance = CreateEgg();
        _tutorialInstance.GetComponent<EggView>().SetLayer("Foreground");
        _celebration.Setup(_tutorialInstance, _gameModel.EggInventory.potentialMoshlingEgg.eggColorIndex);
    }

    private void OnMiniGameSetupCompleted() {
        // Setup is reported complete only after the puzzle finishes its own setup.
        HandleSetupComplete();
    }

    private GameObject CreateEgg() {
        GameObject egg = GameObject.Instantiate(
            Singleton<AssetBundleLibrary>.Instance.LoadEgg(_gameModel.EggInventory.potentialMoshlingEgg.eggSpritePath));
        egg.GetComponent<EggView>().SetColor(_gameModel.EggInventory.potentialMoshlingEgg.eggColorIndex);
        return egg;
    }

    public override void HandleLoadComplete() {
        Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.MUSIC, _bgmSound, 0.6f));
    }

    public override void StartArea() {
        StartCoroutine(TutorialPause());
    }

    public override void DisposeArea() {
        BackButtonManager.Instance.RemoveReceiver(HandlePausePressed);
        BackButtonManager.Instance.RemoveReceiver(HandleTutorialDismissed);
        GameObject.Destroy(_tutorialInstance);
        _eggSlideMinigame.Dispose();
        base.DisposeArea();
        Destroy(gameObject);
    }

    private void HandleTutorialDismissed() {
        _tutorialGroup.SetActive(false);
        _tutorialInstance.SetActive(false);
        StartCoroutine(DelayScramble());
        _tutorialCanBeDismissed = false;

        _fadeOverlay.gameObject.SetActive(true);
        // The overlay fades from its current alpha to 0 over 0.5 s, matching the scramble delay,
        // and is hidden when done.
        _fadeOverlay.DOFade(0f, 0.5f).OnComplete(HandleTutorialFinished);
        BackButtonManager.Instance.RemoveReceiver(HandleTutorialDismissed);
    }

    private System.Collections.IEnumerator DelayScramble() {
        yield return new WaitForSeconds(0.5f);
        _eggSlideMinigame.ScramblePuzzle(HandleScrambleComplete);
    }

    private void HandleScrambleComplete() {
        _eggSlideMinigame.EnableClicks();
    }

    public override void UpdateArea() {
        if (_tutorialCanBeDismissed && Input.GetMouseButtonUp(0)) {
            HandleTutorialDismissed();
        }
    }

    private System.Collections.IEnumerator TutorialPause() {

        yield return new WaitForSeconds(0.5f);
        Singleton<EventManager>.Instance.TriggerEvent(new TutorialEvent("tutorial_slide_to_find_the_egg",
            delegate {
                // Supplies one random integer from 1 to 6 as the message argument each time it is
                // called, since the integer Random.Range excludes its max.
                return new object[] { UnityEngine.Random.Range(1, 7) };
            },
            null, false, false, 5f, true
        ));
        yield return new WaitForSeconds(1f);

        // Tap dismissal is enabled only if the tutorial is still showing, i.e. not already
        // dismissed by a button.
        if (_tutorialGroup.activeSelf) {
            _tutorialCanBeDismissed = true;
        }
    }

    private void HandlePausePressed() {
        ShowSettings();
    }

    private void HandleTutorialFinished() {
        _fadeOverlay.gameObject.SetActive(false);
    }

    private void OnEggFound() {
        // Seconds since the scene loaded, rounded to a whole number, serve as play duration.
        float duration = Mathf.RoundToInt(Time.timeSinceLevelLoad);
        Singleton<EventManager>.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.mini_game_played,
            new Dictionary<string, object> {
                {"game-name", "EggSlide"},
                {"duration-in-seconds", duration}
            }, duration)
        );
        _celebration.gameObject.SetActive(true);
        _celebration.EggFound();
    }
}

/*
 * Runs the sanctuary screen. Setup stores the model and content manager, loads the favourite
 * moshling and, if the inventory holds a daily egg, places it on the podium with its hatch timer.
 * StartArea then unlocks early content, wires button and animation-event listeners, and chooses
 * the egg or no-egg layout. With a hatchable egg, the first tap goes to OnCrackingStart, which
 * zooms the camera and points the hatch controller's onTap at HandleCracking; when cracking
 * completes, hatch animation events hide the cracks and then hand off to the play-area controller.
 * The egg-hunt button alternates between two minigames through a persisted value.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class SanctuaryPlayArea : MonoBehaviour
{
  #region Serialized Fields

  [SerializeField] private SanctuaryPlayAreaController _sanctuaryPlayAreaController;
  [SerializeField] private Image _zooAnimationIcon;

  [Header("Navigation Buttons")]
  [SerializeField] private AudioButton _moshlingCollectionButton;
  [SerializeField] private Button _mapButton;
  [SerializeField] private Button _eggHuntButton;
  [SerializeField] private GameObject _navigationGroup;

  [Header("Egg Stuff")]
  [SerializeField] private EggHatchController _hatchController;
  [SerializeField] private Transform _eggTarget;
  [SerializeField] private Animator _pedestalAnimator;
  [SerializeField] private AnimationEventReciever _pedestalAnimationEventReciever;
  [SerializeField] private EggHatchTimer _eggHatchTimer;

  [Header("Minigame View")]
  [SerializeField] private Animator _animator;

  [Header("Intro Animation")]
  [SerializeField] private Animator _cameraAnimator;
  [SerializeField] private Animator _eggAnimator;
  [SerializeField] private AnimationEventReciever _eggAnimationEventReciever;

  [Header("Audio")]
  [SerializeField] private AudioClip _eggTappedActiveSound;
  [SerializeField] private AudioClip _eggTappedInactiveSound;
  [SerializeField] private AudioClip _sanctuaryIdleMusic;
  [SerializeField] private AudioClip _eggHatchMusic;
  [SerializeField] private AudioClip _missingEggSfx;
  [SerializeField] private AudioClip _EggBoingSfx;
  
  [Header("Other")]
  [SerializeField] private GameObject _world;
  [SerializeField] private GameObject _favoriteMoshlingContainer;
  [SerializeField] private CurrencyCounter _currencyCounter;
  #endregion

  private GameModel _gameModel;
  private EggInventory _eggInventory;
  private SanctuaryEggButton _currentEgg;
  private LockedContentManager _contentManager;
  private MoshlingInfo _moshlingInEgg;
  private MoshlingInfo _redeemedMoshling;
  /// <summary>
  /// Set only when SetupEggs places an egg and cleared in OnHatchComplete; OnApplicationPause uses
  /// it to decide whether to refresh the egg's tap handler.
  /// </summary>
  private bool _eggIsOnPodium;
  /// <summary>
  /// Set by SetupForPanelOpen to silence the bounce and no-egg sounds that animation events would
  /// otherwise play.
  /// </summary>
  private bool _muteEggSound;

  private GameObject _seasonalPrefab;

  public CurrencyCounter GetCurrencyCounter
  {
    get { return _currencyCounter; }
  }

  /// <summary>
  /// Must run before StartArea, which reads the content manager and egg inventory stored here; the
  /// UI starts hidden until the intro logic decides what to show.
  /// </summary>
  public void Setup(GameModel gameModel, LockedContentManager contentManager, MoshlingInfo moshlingInEgg, MoshlingInfo redeemedMoshling)
  {
    _gameModel = gameModel;
    _eggInventory = _gameModel.EggInventory;
    _contentManager = contentManager;
    _moshlingInEgg = moshlingInEgg;
    _redeemedMoshling = redeemedMoshling;
    _muteEggSound = false;

    _zooAnimationIcon.gameObject.SetActive(false);
    _navigationGroup.SetActive(true);
    _currencyCounter.RefreshCurrencyLabel();
    ToggleUI(false);

    LoadFavoriteMoshling();
    SetupEggs();
  }

  public void SetupSanctuaryAfterHatch()
  {
    SetupSanctuaryWithoutEgg();
  }

  private void LoadFavoriteMoshling()
  {
    MoshlingView moshling = MoshlingLoader.Load(_gameModel.MoshlingLibrary.favouriteMoshling.moshlingInfo,
      _favoriteMoshlingContainer.transform, 0.0125f).GetComponent<MoshlingView>();
    moshling.SetLayer(-2, "Foreground");
    moshling.ChangeAnimation(MoshlingAnimation.IDLE);
  }

  public void StartArea()
  {
    // The intro trigger is set but the completion logic is called at once, not from an animation
    // event.
    _cameraAnimator.SetTrigger("PlayIntro");
    InitUI();
    OnSanctuaryIntroComplete();
  }

  private void OnSanctuaryIntroComplete()
  {
    bool isEggUnlocked = _contentManager.IsUnlocked(LockedContentType.EggFinderButton);
    bool isShopUnlocked = _contentManager.IsUnlocked(LockedContentType.Shop);
    bool isArcadeUnlocked = _contentManager.IsUnlocked(LockedContentType.ArcadeButton);

    _mapButton.gameObject.SetActive(_contentManager.IsUnlocked(LockedContentType.Map));
    
    // Runs while any of the three features is locked: the intro tutorial shows only the first
    // time, then all four are unlocked so later visits skip this block.
    if (!isShopUnlocked || !isArcadeUnlocked || !isEggUnlocked)
    {
      if (!_contentManager.IsUnlocked(LockedContentType.SanctuaryIntro))
      {
        ToggleUI(false);
        _moshlingCollectionButton.gameObject.SetActive(false);
        Singleton<EventManager>.Instance.TriggerEvent(new TutorialEvent("tutorial_sanctuary_intro"));
      }
      
      _contentManager.UnlockContent(LockedContentType.SanctuaryIntro);
      _contentManager.UnlockContent(LockedContentType.EggFinderButton);
      _contentManager.UnlockContent(LockedContentType.Shop);
      _contentManager.UnlockContent(LockedContentType.ArcadeButton);
    }
    SetupListeners();

    _eggAnimationEventReciever.AddEventListener("PlayBounceSound", PlayBounceSound);
    _pedestalAnimationEventReciever.AddEventListener("NoEggSound", PlayNoEggSound);

    if (_eggInventory.HasDailyEgg)
      SetupSanctuaryWithEgg();
    else
      SetupSanctuaryWithoutEgg();

    Singleton<EventManager>.Instance.TriggerEvent(new MoshlingAudioEvent(MoshlingAudioClipEnum.Hello));

    // Placed after the egg setup so a redeemed moshling overrides it, hiding the UI and blocking
    // both the egg and the egg-hunt button.
    if (_redeemedMoshling != null)
    {
      ToggleUI(false);
      _hatchController.Deactivate();
      _eggHuntButton.interactable = false;
      Singleton<EventManager>.Instance.TriggerEvent(new MoshlingRedeemedEvent(_redeemedMoshling.moshlingID));
    }
  }

  public void Dispose()
  {
    RemoveListeners();
    _gameModel.HappinessModel.SetExcited(false);
  }

  #region Egg

  /// <summary>
  /// The UI is shown only once the Map is unlocked. A ready egg makes the moshling excited, becomes
  /// hatchable and returns early, skipping the notification step.
  /// </summary>
  private void SetupSanctuaryWithEgg()
  {
    _eggAnimator.SetBool("DailyEgg", true);
    if (_contentManager.IsUnlocked(LockedContentType.Map))
      ToggleUI(true);

    if (_eggInventory.DailyEggIsReadyToHatch())
    {
      if (_contentManager.IsUnlocked(LockedContentType.Map))
        Singleton<EventManager>.Instance.TriggerEvent(new TutorialEvent("tutorial_sanctuary_intro_egg", null, null, false, true, 5f, false));
      _gameModel.HappinessModel.SetExcited(true);
      SetupHatchableDailyEgg();
      return;
    }
    
    // After the wait tutorial has been seen, local notification 1 is scheduled (EggHatched cancels
    // the same id); before that, the wait tutorial shows and tutorial text is persisted as
    // disabled.
    if (Tutorials.TutorialController.HasCompletedTutorial("tutorial_egg_wait"))
    {
      // Allow notifications to happen
      NotificationManager.RegisterForNotifications();
      NotificationManager.ScheduleLocalNotification(1);
    }
    else
    {
      // Show egg wait text
      Singleton<EventManager>.Instance.TriggerEvent(new TutorialEvent("tutorial_egg_wait"));
      PersistanceSystem.PersistData(PersistanceKey.TUTORIAL_TEXT_ENABLED, "false");
    }

    SetupUnHatchableDailyEgg();
  }

  private void SetupSanctuaryWithoutEgg()
  {
    _eggHatchTimer.ShowTimer(false);
    _eggAnimator.SetBool("DailyEgg", false);
    _eggHuntButton.interactable = true;
    if (_contentManager.IsUnlocked(LockedContentType.Map))
      ToggleUI(true);
    // Having no egg is what unlocks egg hunting.
    if (!_contentManager.IsUnlocked(LockedContentType.EggHunting))
      _contentManager.UnlockContent(LockedContentType.EggHunting);
    _pedestalAnimator.SetTrigger("NoEgg");
    Singleton<EventManager>.Instance.TriggerEvent(new TutorialEvent("tutorial_no_egg",null,null,false,true));
  }

  private void SetupHatchableDailyEgg()
  {
    // The first tap goes to OnCrackingStart instead of cracking; Setup also turns input back on.
    _eggAnimator.SetBool("IsHatchable", true);
    _hatchController.onTap = OnCrackingStart;
    _hatchController.Setup(OnCrackingCompleted, _moshlingInEgg, "Default");
  }

  private void SetupUnHatchableDailyEgg()
  {
    // Each tap disables input, and it stays off until EnableInput runs, as in
    // OnMembershipPopUpClosed.
    _hatchController.onTap = worldMousePos =>
    {
      _hatchController.DisableInput();
      Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _eggTappedInactiveSound, 1f));
      _eggAnimator.SetTrigger("NotReadyTap");
      Singleton<EventManager>.Instance.TriggerEvent(new TutorialEvent("tutorial_egg_not_ready"));
    };
  }

  private void OnMembershipPopUpClosed()
  {
    _hatchController.EnableInput();
  }

  public void EggHatched()
  {
    // Cancels the same notification id that SetupSanctuaryWithEgg schedules, then removes the egg
    // from the inventory.
    NotificationManager.CancelUnseenNotification(1);

    _eggInventory.ConsumeEgg();
  }

  public void ResetCamera()
  {
    _cameraAnimator.SetBool("ZoomedOnEgg", false);
  }

  public void SlowResetCamera()
  {
    _cameraAnimator.SetTrigger("SlowZoom");
    _cameraAnimator.SetBool("ZoomedOnEgg", false);
  }

  #endregion

  public void PlayDoorOpenAnim()
  {
    // The animator is re-enabled because OnCollectionDown switches it off.
    _animator.enabled = true;
    _animator.SetBool("DoorOpen", true);
    RemoveListeners();
  }


  public Transform GetZooTargetTransform()
  {
    return _moshlingCollectionButton.transform;
  }

  public void OpenZooDoor()
  {
    _animator.enabled = true;
    _animator.SetTrigger("DoorOpen");
  }


  /// <summary>
  /// On resume, time may have passed, so readiness is checked again and the tap handler is replaced
  /// to match.
  /// </summary>
  private void OnApplicationPause(bool pause)
  {
    if (!pause && _eggIsOnPodium)
    {
      if (_eggInventory.DailyEggIsReadyToHatch())
        SetupHatchableDailyEgg();
      else
        SetupUnHatchableDailyEgg();
    }
  }

  #region Listeners
  private void SetupListeners()
  {
    _moshlingCollectionButton.onMouseDown.AddListener(OnCollectionDown);
    _moshlingCollectionButton.onClick.AddListener(OnCollectionReleased);
    _eggHuntButton.onClick.AddListener(OnEggHuntPressed);
  }

  /// <summary>
  /// Removes only the collection click listener; the mouse-down and egg-hunt listeners stay
  /// attached.
  /// </summary>
  private void RemoveListeners()
  {
    _moshlingCollectionButton.onClick.RemoveListener(OnCollectionReleased);
  }
  #endregion

  private void SetupEggs()
  {
    if (_eggInventory.HasDailyEgg)
    {
      GameObject dailyEgg = Instantiate(AssetBundleLibrary.Instance.LoadEgg(_eggInventory.dailyEgg.eggSpritePath));
      dailyEgg.transform.SetParent(_eggTarget, false);
      dailyEgg.GetComponent<EggView>().SetColor(_eggInventory.dailyEgg.eggColorIndex);
      _eggIsOnPodium = true;
      _eggHatchTimer.Init(_eggInventory);
      _eggHatchTimer.ShowTimer(true);
    }
  }

  /// <summary>
  /// Runs once per hatch: it swaps onTap to HandleCracking, so this first tap leaves no crack and
  /// later taps do. Idle music drops to 0.05 volume.
  /// </summary>
  private void OnCrackingStart(Vector3 worldMousePos)
  {
    Singleton<EventManager>.Instance.TriggerEvent(new EndCurrentRepeatingTutorialEvent());
    Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _eggTappedActiveSound, 1f));
    Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.MUSIC, _sanctuaryIdleMusic, 0.05f));
    ToggleUI(false);
    _eggHatchTimer.ShowTimer(false);
    _cameraAnimator.SetBool("ZoomedOnEgg", true);
    _eggAnimator.SetTrigger("Hatching");
    _hatchController.TappingStarted();
    _hatchController.onTap = _hatchController.HandleCracking;

    Singleton<EventManager>.Instance.TriggerEvent(
      new AnalyticFTUEEvent(FTUEStepName.EggTapped, ""));
  }

  private void OnCrackingCompleted()
  {
    _cameraAnimator.SetTrigger("PlayHatch");
    Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _eggHatchMusic, 1f));
    Singleton<EventManager>.Instance.TriggerEvent(new TutorialEvent("tutorial_sanctuary_egg_cracking", () => new object[] { UnityEngine.Random.Range(1, 3)},null,false,false));
    Singleton<EventManager>.Instance.TriggerEvent(new AnalyticFTUEEvent(FTUEStepName.EggHatched, ""));
    // Listeners are added before the hatch trigger so the animation's events are caught;
    // FlashWhite gets an empty handler.
    _eggAnimationEventReciever.AddEventListener("FlashWhite", () => { });
    _eggAnimationEventReciever.AddEventListener("HideEgg", OnHideEggRequest);
    _eggAnimationEventReciever.AddEventListener("HatchComplete", OnHatchComplete);
    _eggAnimator.SetTrigger("PlayHatch");
  }

  private void OnHideEggRequest()
  {
    _hatchController.HideAllCracks();
  }

  private void OnHatchComplete()
  {
    // Hiding the controller stops all further taps before the play-area controller takes over.
    _hatchController.gameObject.SetActive(false);
    _sanctuaryPlayAreaController.OnEggHatched();
    _eggIsOnPodium = false;
  }

  private void OnCollectionDown()
  {
    _animator.enabled = false;
  }

  private void OnCollectionReleased()
  {
    // Disabled so a second release cannot queue another scene load; the collection opens with
    // arguments null and "Sanctuary".
    _moshlingCollectionButton.enabled = false;
    Singleton<EventManager>.Instance.TriggerEvent(new EndTutorialEvent());
    Singleton<EventManager>.Instance.TriggerEvent(new LoadPlayAreaEvent("MoshlingCollection", new object[]
    {
      null,
      "Sanctuary"
    }));
  }

  public void SetupForPanelOpen() 
  {
    Singleton<EventManager>.Instance.TriggerEvent(new EndTutorialEvent());
    Singleton<EventManager>.Instance.TriggerEvent(new ClearTutorialEvent());
    RemoveListeners();
    ToggleUI(false);
    // Muted and deactivated so egg sounds and taps stop while the panel covers the sanctuary.
    _muteEggSound = true;
    _hatchController.Deactivate();
  }

  private void PlayNoEggSound()
  {
    if(!_muteEggSound)
      Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _missingEggSfx, 1f));
  }

  private void PlayBounceSound()
  {
    if(!_muteEggSound)
      Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _EggBoingSfx, 1f));
  }

  private void OnEggHuntPressed()
  {
    string gameToLoad;

    // The first press unlocks the Map; both branches choose the game the same way.
    if (!_contentManager.IsUnlocked(LockedContentType.Map))
    {
      _contentManager.UnlockContent(LockedContentType.Map);
      gameToLoad = getEggGameToLoad();
    }
    else
    {
      gameToLoad = getEggGameToLoad();
    }

    EventManager dispatcher = Singleton<EventManager>.Instance;
    // The load waits until the 0.2-second podium shrink finishes, then sends the analytics and
    // load events.
    DG.Tweening.Sequence shrinkDelay = DOTween.Sequence();
    shrinkDelay.Append(AppUtils.CreateShrinkAnim(_pedestalAnimator.transform, 0.2f));
    shrinkDelay.OnComplete(() =>
    {
      dispatcher.TriggerEvent(new AnalyticFTUEEvent(FTUEStepName.PodiumTapped, ""));
      dispatcher.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.TouchAreaMainMap, new Dictionary<string, object>{
        { "game-name", gameToLoad }
      }));
      dispatcher.TriggerEvent(new LoadPlayAreaEvent(gameToLoad));
    });

    shrinkDelay.Play();
  }

  /// <summary>
  /// Alternates on each call and saves the choice: nothing stored gives EggHunt, then EggGrab, then
  /// EggHunt again.
  /// </summary>
  string getEggGameToLoad()
  {
    string gameToLaunch;
    switch (PersistanceSystem.GetValueFor(PersistanceKey.LAST_EGG_GAME))
    {
      case "EggHunt":
        gameToLaunch = "EggGrab";
        break;
      case "EggGrab":
        gameToLaunch = "EggHunt";
        break;
      default:
        gameToLaunch = "EggHunt";
        break;
    }
    PersistanceSystem.PersistData(PersistanceKey.LAST_EGG_GAME, gameToLaunch);
    return gameToLaunch;
  }


  #region UI

  private void InitUI()
  {
    _eggHuntButton.interactable = false;

    ToggleUI(false);
  }

  /// <summary>
  /// The map button is shown whenever this is called with true, so the egg setups pass true only
  /// once the Map is unlocked.
  /// </summary>
  public void ToggleUI(bool visible)
  {
    _moshlingCollectionButton.gameObject.SetActive(visible);
    _mapButton.gameObject.SetActive(visible);
    _currencyCounter.gameObject.SetActive(visible);
  }

  #endregion
}

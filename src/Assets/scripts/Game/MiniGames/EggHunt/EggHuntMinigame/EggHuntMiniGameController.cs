/*
 * Runs one egg hunt round. SetupArea picks a background name and queues a download task for it.
 * The name is the seasonal prefab's name, a random configured name once the hunt has been
 * completed before, or a fixed tutorial background. HandleSetupComplete generates the egg, builds
 * the level and the tutorial egg, and wires the Go and back buttons. StartArea starts the tutorial
 * prompt and a 20-second hint timer. UpdateArea lets a tap dismiss the tutorial and otherwise
 * forwards each frame to the level's EggHuntMinigame, whose found-egg callback logs the time,
 * shows the celebration and records completion.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using SimpleJSON;

public class EggHuntMiniGameController : AbstractMinigameInterface
{
  private const string EGG_HUNT_ASSETS_FOLDER = "/MiniGames/EggHunt";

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

  private GameObject _levelInstance;
  private GameObject _tutorialInstance;
  private bool _tutorialCanBeDismissed;
  private EggHuntMinigame _eggHuntMinigame;
  private IEnumerator _feedbackRoutine;

  private string _eggHuntBkgsCachedFolderPath;
  private List<string> _availableBackgrounds = new List<string>();
  private string _randBkgName;
  private GameObject _seasonalBkgPrefab;

  public override void SetupArea()
  {
    _eggHuntBkgsCachedFolderPath = Application.persistentDataPath + EGG_HUNT_ASSETS_FOLDER;

    // The config text must be JSON with a "backgrounds" array of names; each entry is appended in
    // order.
    ParseJsonConfigFile(Singleton<AssetBundleLibrary>.Instance.GetConfigText("egg-hunt"));

    _seasonalBkgPrefab = SeasonalEventManager.Instance.GetEggHuntPrefab();

    // Must come after the seasonal lookup, because a seasonal prefab overrides the random pick.
    GetRandomBackgroundName();

    // The task writes name.jpg under this folder, which is the path EggHuntMinigame later loads
    // the image from.
    AddSetupTask(new EggHuntDownloadTask(_gameModel, _randBkgName, _eggHuntBkgsCachedFolderPath));

    base.SetupArea();
  }


  private void ParseJsonConfigFile(string jsonEggHuntConfig)
  {
    JSONArray backgroundJsonList = JSON.Parse(jsonEggHuntConfig)["backgrounds"].AsArray;

    for (int i = 0; i < backgroundJsonList.Count; i++)
    {
      _availableBackgrounds.Add(backgroundJsonList[i]);
    }
  }

  /**
   * Picks the background image for this level.
   */
  private void GetRandomBackgroundName()
  {
    // The seasonal name wins. Otherwise Boolean.Parse of the stored completion flag decides, and
    // it throws if the value is not "True" or "False".
    if (_seasonalBkgPrefab != null)
    {
      _randBkgName = _seasonalBkgPrefab.name;
      return;
    }
    else if (Boolean.Parse(PersistanceSystem.GetValueFor(PersistanceKey.EGG_HUNT_COMPLETED)))
    {
      // Random.Range with ints excludes the upper bound, so 4 names give an index from 0 to 3. An
      // empty list would make this index fail.
      _randBkgName = _availableBackgrounds[UnityEngine.Random.Range(0, _availableBackgrounds.Count)];
    }
    else
    {
      //Background with Egg partially behind Rug for Tutorial
      _randBkgName = "BkgEggHunt11";
    }

    Debug.Log("[EggHuntMiniGameController] GetRandomBackground : " + _randBkgName);
  }

  protected override void HandleSetupComplete()
  {
    _gameModel.EggInventory.GenerateMoshlingEggs(1, true);

    LoadEggHuntLevel();

    _goButton.onClick.AddListener(HandleTutorialDismissed);
    _backButton.onClick.AddListener(HandlePausePressed);

    BackButtonManager.Instance.AddReceiver(HandlePausePressed);
    BackButtonManager.Instance.AddReceiver(HandleTutorialDismissed);

    // This egg is shown in the tutorial panel and is reused by the celebration, which reactivates
    // it.
    _tutorialInstance = Instantiate(Singleton<AssetBundleLibrary>.Instance.LoadEgg(_gameModel.EggInventory.potentialMoshlingEgg.eggSpritePath));

    int eggColorIndex = _gameModel.EggInventory.potentialMoshlingEgg.eggColorIndex;
    _tutorialInstance.GetComponent<EggView>().SetColor(eggColorIndex);
    _tutorialInstance.GetComponent<EggView>().SetLayer("Foreground");

    _celebration.Setup(_tutorialInstance, eggColorIndex);

    base.HandleSetupComplete();
  }

  public override void HandleLoadComplete()
  {
    Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.MUSIC, _bgmSound, 0.6f));
  }

  public override void StartArea()
  {
    StartCoroutine(TutorialPause());

    _feedbackRoutine = FeedbackRoutine();
    StartCoroutine(_feedbackRoutine);
  }

  public override void DisposeArea()
  {
    BackButtonManager.Instance.RemoveReceiver(HandlePausePressed);
    BackButtonManager.Instance.RemoveReceiver(HandleTutorialDismissed);

    Destroy(_levelInstance);
    base.DisposeArea();
    Destroy(gameObject);
  }

  private void HandleTutorialDismissed()
  {
    _tutorialGroup.SetActive(false);
    _tutorialInstance.SetActive(false);
    _eggHuntMinigame.ShowEgg();

    // Clearing the flag sends later frames to the minigame in UpdateArea.
    _tutorialCanBeDismissed = false;

    _fadeOverlay.gameObject.SetActive(true);
    // The overlay fades to transparent in 0.5 s and is then deactivated so it stops covering the
    // scene.
    _fadeOverlay.DOFade(0, 0.5f).OnComplete(() => { _fadeOverlay.gameObject.SetActive(false); });

    BackButtonManager.Instance.RemoveReceiver(HandleTutorialDismissed);
  }

  public override void UpdateArea()
  {
    // This becomes true only 1.5 s after StartArea (see TutorialPause). Until then frames already
    // go to the minigame, but its hint shakes stay off until ShowEgg.
    if (_tutorialCanBeDismissed == true)
    {
      if (Input.GetMouseButtonUp(0))
      {
        HandleTutorialDismissed();
      }
    }
    else
    {
      _eggHuntMinigame.HandleUpdate();
    }
  }

  private void LoadEggHuntLevel()
  {
    // A seasonal prefab is instantiated directly. Otherwise the prefab is loaded by background
    // name from the shared egg hunt scene bundle.
    var levelPrefab = _seasonalBkgPrefab;

    if (levelPrefab == null)
    {
      levelPrefab = Singleton<AssetBundleLibrary>.Instance.LoadGameObject(AssetBundleType.SCENES, "shared_egghunt", _randBkgName);
    }

    SetupEggHuntLevel(levelPrefab);
  }

  private void SetupEggHuntLevel(GameObject levelPrefab)
  {
    GameObject level = Instantiate(levelPrefab);

    GameObject canvasCamera = GameObject.Find("Canvas-Camera");
    level.transform.SetParent(canvasCamera.transform, false);
    canvasCamera.GetComponent<Canvas>().worldCamera = Camera.main;

    // As the first sibling, the level draws behind the canvas's other UI.
    level.transform.SetAsFirstSibling();

    _eggHuntMinigame = level.GetComponent<EggHuntMinigame>();

    _eggHuntMinigame.Setup(_eggHuntBkgsCachedFolderPath, levelPrefab.name, _gameModel.EggInventory.potentialMoshlingEgg, () =>
    {
      // timeSinceLevelLoad is rounded to the nearest second, so 12.6 becomes 13.
      float roundedTime = Mathf.RoundToInt(Time.timeSinceLevelLoad);
      Singleton<EventManager>.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.egghunt_completion_time, new Dictionary<string, object>
      {
        { "game-name", "EggHunt" },
        { "duration-in-seconds", roundedTime }
      }, roundedTime));

      // Stops the pending hint prompt so it cannot play over the celebration.
      if (_feedbackRoutine != null)
      {
        StopCoroutine(_feedbackRoutine);
      }

      _celebration.gameObject.SetActive(true);
      _celebration.EggFound();

      // With this flag set, later rounds take the random-background and random-location paths.
      PersistanceSystem.PersistData(PersistanceKey.EGG_HUNT_COMPLETED, true.ToString());
    });

    _levelInstance = level;
  }

  /// <summary>
  /// Maps the target's anchorMin into the tutorial group's anchor box, then into world space. With
  /// group x-anchors 0.2 to 0.8 and a target x of 0.5, x = 0.2 + 0.5 × 0.6 = 0.5.
  /// </summary>
  private Vector2 ConvertToWorldPos(RectTransform target)
  {
    RectTransform rectTransform = _tutorialGroup.GetComponent<RectTransform>();

    Vector2 anchorDistance = rectTransform.anchorMax - rectTransform.anchorMin;

    Vector2 ratio = new Vector2(rectTransform.anchorMin.x + target.anchorMin.x * anchorDistance.x, rectTransform.anchorMin.y + target.anchorMin.y * anchorDistance.y);
    Vector2 worldPosition = Camera.main.ViewportToWorldPoint(ratio);

    return worldPosition;
  }

  private IEnumerator TutorialPause()
  {
    yield return new WaitForSeconds(0.5f);

    // The callback's Random.Range(1, 7) yields a value from 1 to 6.
    Singleton<EventManager>.Instance.TriggerEvent(new TutorialEvent("tutorial_can_you_find_the_egg", () => { return new object[] { UnityEngine.Random.Range(1, 7) }; }));

    yield return new WaitForSeconds(1);

    // Skipped when the Go button has already dismissed the tutorial during the wait.
    if (_tutorialGroup.activeSelf)
    {
      _tutorialCanBeDismissed = true;
    }
  }

  private IEnumerator FeedbackRoutine()
  {
    yield return new WaitForSeconds(20);

    Singleton<EventManager>.Instance.TriggerEvent(new TutorialEvent("tutorial_where_can_it_be", () => { return new object[] { UnityEngine.Random.Range(1, 3) }; }, null, false, true, 20));

    _feedbackRoutine = null;
  }

  private void HandlePausePressed()
  {
    ShowSettings();
  }
}

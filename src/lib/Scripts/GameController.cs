/*
 * Scene entry point that builds the GameModel, wires game-wide event listeners and fires startup
 * and session analytics. Start creates the model and hands this controller to the play area;
 * InitGameController then initializes the mailbox, registers listeners, applies the stored mute
 * settings, sends startup analytics, may schedule notifications, runs upgrades and finally starts
 * Firebase auth, whose callback starts the game. Session length is measured from _startTime, reset
 * at launch and on each resume, and reported when the app pauses or quits.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class GameController : MonoBehaviour
{
    #region Variables

    [SerializeField]
    private PlayAreaController _playAreaController = null;
    [SerializeField]
    private Tutorials.TutorialController _tutorialController = null;
    [SerializeField]
    private MailBoxController _mailBoxController = null;
    [SerializeField]
    private Canvas _gameCanvas = null;
    [SerializeField]
    private Canvas _canvasConstantRatio = null;
    [SerializeField]
    private Canvas _tutorialCanvas = null;
    [SerializeField]
    private RoxAwardView _awardView = null;
    
    /// <summary>
    /// Realtime at session start; set in InitGameController and on resume, read by
    /// SendEndSessionAnalytic.
    /// </summary>
    float _startTime;

    public GameModel GameModel { get; private set; }
    public MailBoxController MailBoxController { get { return _mailBoxController; } }

    public Canvas GetPopUpCanvas()
    {
        return _gameCanvas;
    }

    public Canvas GetPopUpConstantRatioCanvas()
    {
        return _canvasConstantRatio;
    }

    #endregion

    #region Initialization
    
    void Start()
    {
        Debug.LogWarning("[GameController] Start ");
        // GameModel stays null until Start runs, so InitGameController must be called after Start.
        GameModel = new GameModel();
        _playAreaController.Setup(this);
    }

    public void InitGameController()
    {
        Debug.Log("[GameController] InitGameController");

        _mailBoxController.Init(GameModel);

        Debug.Log("[GameController] RegisterEvents ");
        RegisterEvents();

        // A stored "1" means off, so each flag is true when that channel should be muted.
        Singleton<EventManager>.Instance.TriggerEvent(new MuteAudioEvent(PersistanceSystem.GetValueFor(PersistanceKey.MUSIC_ON) == "1", PersistanceSystem.GetValueFor(PersistanceKey.SFX_ON) == "1"));

        Debug.Log("[GameController] FireStartupAnalytics ");
        // Marks the session start before any analytics, giving SendEndSessionAnalytic its
        // baseline.
        this._startTime = Time.realtimeSinceStartup;
        FireStartupAnalytics();

        Debug.Log("[GameController] NotificationManager ");
        if (NotificationManager.hasSeenNotificationOptIn)
        {
            // Scheduled only after the player has seen the notification opt-in, using the adopted
            // moshling's name.
            NotificationManager.ScheduleStartupNotifications(GameModel.MoshlingLibrary.GetAdoptedMoshling().moshlingInfo.moshlingName);
        }

        Debug.Log("[GameController] HandleUpgradesAfterGameModel ");
        UpgradeController.HandleUpgradesAfterGameModel(GameModel);
        // Written after FireStartupAnalytics, which reads the previous launch time to decide on
        // yesterday's stats; writing first would make that check always see today.
        PersistanceSystem.PersistData(PersistanceKey.LAST_LAUNCHED, System.DateTime.Now.ToString());

        // Seasonal components are initialized only when a season ID is set and the season is not
        // already active.
        if (!string.IsNullOrEmpty(SeasonalEventManager.Instance.SeasonID) && !SeasonalEventManager.Instance.IsSeasonActive)
        {
            SeasonalEventManager.Instance.InitComponents(GameModel);
        }

        Debug.Log("[GameController] InitGameController done ");

        // Starting the game waits for Firebase auth setup to finish.
        FirebaseUtil.AuthController.Init(GameModel, OnFirebaseSetupFinished, GetPopUpConstantRatioCanvas());
    }

    private void OnFirebaseSetupFinished()
    {
        Debug.Log("[GameController] OnFirebaseSetupFinished");
        _playAreaController.StartGame(GameModel);
    }

    #endregion

    #region App Pause/Play/Quit Handling

    void OnApplicationQuit()
    {
        SendEndSessionAnalytic();
    }

    /// <summary>
    /// Pausing ends the session for analytics and resuming starts a new one by resetting the start
    /// time. Example: resumed at 100 s and paused at 460 s reports a length of 360.
    /// </summary>
    void OnApplicationPause(bool paused)
    {
        if(paused)
        {
            SendEndSessionAnalytic();
        }
        else
        {
            _startTime = Time.realtimeSinceStartup;
        }
    }

    void SendEndSessionAnalytic()
    {
        // Length is whole seconds, rounded to nearest.
        Singleton<EventManager>.Instance.TriggerEvent(new FacebookAnalyticEvent(
            eventType: AnalyticNames.END_SESSION,
            eventParameters: new Dictionary<string, object>() {
                { "length", Mathf.RoundToInt(Time.realtimeSinceStartup - _startTime) }
            }
        ));
    }
    #endregion

    #region Event Listening/Handling

    void RegisterEvents()
    {
        // Listeners are keyed by event-name strings: some use a NAME constant, others
        // typeof(...).ToString() or FullName, which give the same text for non-generic types.
        var eventManager = Singleton<EventManager>.Instance;

        // One PlayAreaEventListener instance handles both play-area and minigame load events.
        PlayAreaEventListener playAreaListener = new PlayAreaEventListener(_playAreaController);
        eventManager.AddListener(playAreaListener, typeof(LoadPlayAreaEvent).ToString());
        eventManager.AddListener(playAreaListener, typeof(LoadMinigameEvent).ToString());

        // One tutorial listener receives all four tutorial event names.
        TutorialEventListener tutorialEventListener = new TutorialEventListener(_tutorialController, _tutorialCanvas);
        eventManager.AddListener(tutorialEventListener, TutorialEvent.NAME);
        eventManager.AddListener(tutorialEventListener, ClearTutorialEvent.NAME);
        eventManager.AddListener(tutorialEventListener, EndTutorialEvent.NAME);
        eventManager.AddListener(tutorialEventListener, EndCurrentRepeatingTutorialEvent.NAME);

        // AwardEggEvent Listeners
        eventManager.AddListener(new AwardEggEventListener(GameModel), typeof(AwardEggEvent).ToString());

        // AwardItemEvent Listeners
        _awardView.Setup(GameModel.CurrencyModelRox);

        eventManager.AddListener(new AwardItemEventListener(GameModel.InventoryModel), AwardItemEvent.NAME);
        // _awardView was set up just above with the rox currency model before this listener takes
        // it.
        eventManager.AddListener(new AwardRoxEventListener(GameModel, _awardView), typeof(AwardRoxEvent).ToString());
        eventManager.AddListener(new AwardMonstarEventListener(GameModel, _canvasConstantRatio), typeof(AwardMonstarEvent).ToString());
        eventManager.AddListener(new ParentalGateEventListener(_canvasConstantRatio), typeof(ParentalGateEvent).ToString());
        eventManager.AddListener(
            new ShowCodeEntryEventListener(GameModel, _mailBoxController.FriendedController, _canvasConstantRatio),
            typeof(ShowCodeEntryEvent).ToString());
        eventManager.AddListener(
            new ShowPrizeRewardEventListener(GameModel, _canvasConstantRatio),
            typeof(ShowPrizeRewardEvent).ToString());
        eventManager.AddListener(
            new MoshlingRedeemedEventListener(GameModel),
            typeof(MoshlingRedeemedEvent).ToString());

        ShowSpoonsPopupEventListener showSpoonsPopupEventListener =
            new ShowSpoonsPopupEventListener(_canvasConstantRatio, GameModel);
        eventManager.AddListener(showSpoonsPopupEventListener, typeof(ShowSpoonsPopupEvent).FullName);

        ShowMonstarLockPopupEventListener showMonstarLockPopupEventListener =
            new ShowMonstarLockPopupEventListener(_canvasConstantRatio, GameModel.MonstarModel);
        eventManager.AddListener(showMonstarLockPopupEventListener, typeof(ShowMonstarLockPopupEvent).FullName);

        ShowMailPopUpEventListener showMailPopUpEventListener = new ShowMailPopUpEventListener(
            GameModel, _canvasConstantRatio, _mailBoxController);
        Singleton<EventManager>.Instance.AddListener(showMailPopUpEventListener,
            typeof(ShowMailPopUpEvent).ToString());
    }

    void FireStartupAnalytics()
    {
        string os = "";
        
        // os is always reported as "Android".
        os = "Android";

        Dictionary<string, object> appOpenParams = new Dictionary<string, object>();
        appOpenParams.Add("appVersion", GameVersionComponent.VersionId);
        // Every startup event is marked as a production build.
        appOpenParams.Add("production", true);
        Singleton<EventManager>.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.STARTUP, appOpenParams));

        // Sent on every launch; the analytics listener records AppStarted only once.
        Singleton<EventManager>.Instance.TriggerEvent(new AnalyticFTUEEvent(FTUEStepName.AppStarted));

        DateTime launchedTime = System.DateTime.Now;
        // If the stored value is missing or unparsable, TryParse sets launchedTime to
        // DateTime.MinValue, which counts as an earlier day.
        DateTime.TryParse(PersistanceSystem.GetValueFor(PersistanceKey.LAST_LAUNCHED), out launchedTime);
        if (launchedTime.Date < System.DateTime.Now.Date) //If the last time the app was used is less than today, send out yesterday logs
        {
            // The stored rox total is reported both as a parameter and as the value to sum, then
            // reset to "0" for the new day.
            float yesterdayRox = float.Parse(PersistanceSystem.GetValueFor(PersistanceKey.ROX_OBTAINED_YESTERDAY));

            Singleton<EventManager>.Instance.TriggerEvent(new FacebookAnalyticEvent(
                eventType: AnalyticNames.YESTERDAY_STATS,
                eventParameters: new Dictionary<string, object>() {
                { "rox", yesterdayRox }
            },
                valueToSum: yesterdayRox
            ));

            PersistanceSystem.PersistData(PersistanceKey.ROX_OBTAINED_YESTERDAY, "0");
        }

        // Width over height: 1920x1080 gives 1.78 and is supported, while 2340x1080 gives 2.17 and
        // is flagged "NOT supported".
        float screenRatio = (float)Screen.width / (float)Screen.height;
        string deviceSupported = "supported";

        if (screenRatio > 1.8f) 
        {
            deviceSupported = "NOT supported";
        }

        Singleton<EventManager>.Instance.TriggerEvent(new FacebookAnalyticEvent(
            eventType: AnalyticNames.DEVICE_INFO,
            eventParameters: new Dictionary<string, object>() {
            { "screenRatio", screenRatio },
            { "supportedRatio", deviceSupported },
            { "os", os }
        }
        ));
    }

    #endregion
}

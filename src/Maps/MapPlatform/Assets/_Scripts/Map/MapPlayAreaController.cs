/*
 * Drives the map hub. SetupArea collects every map button into one list and wires click handlers,
 * the audio listener and the back button. It queues the daily wheel download and, when online,
 * mailbox and competition setup tasks. It then sets buttons and the egg hatch timer to the online
 * state captured at that moment. StartArea acts only on its first call: on the first launch it
 * plays the intro video before showing the map, and after the show it adds the eggs bar, mail, the
 * competition popup and possibly a save-backup prompt. Most button actions disable all map buttons
 * and re-enable them in the close callback. DisposeArea undoes the registrations made during
 * setup.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using System;

public class MapPlayAreaController : AbstractPlayAreaInterface {

    /// <summary>
    /// Minimum number of days after the last backup prompt before ShouldShowSaveBackupPrompt can
    /// return true again.
    /// </summary>
    private const int DAYS_BETWEEN_BACKUP_REMINDERS = 7;

    [SerializeField]
    private HiddenEggView[] _hiddenEggViews;
    [SerializeField]
    private Canvas _mapCanvas;
    [SerializeField]
    private Canvas _mailCanvas;
    [SerializeField]
    private ExitConfirmView _exitview;

    [Header("GameObjects")]
    [SerializeField]
    private MapPlayArea _playArea; 
    [SerializeField]
    private Transform _mapImageParent;
    [SerializeField]
    private Animator _areaEggHighlight;
    [SerializeField]
    private GoogenCompetitionMapIcon _googenCompetitionMapIcon;

    [Header("Buttons Model")]
    [SerializeField]
    private MapButton _codeCrackerButton;
    [SerializeField]
    private MapButton _treasureScannerButton;
    [SerializeField]
    private MapButton _settingsButton;
    [SerializeField]
    private MapButton _wheelButton;
    [SerializeField]
    private MapButton _mailButton;
    [SerializeField]
    public MapMailButton _mailNotificationButton;
    [SerializeField]
    private MapButton[] _sceneMapButtons;
    [SerializeField]
    private MapButton[] _tutoMapButtons;

    /// <summary>
    /// Union of scene, tutorial and fixed buttons. Enable, disable, offline-state and listener
    /// removal all iterate this list, so it must be filled before any of them run.
    /// </summary>
    private List<MapButton> _allMapButtons = new List<MapButton>();

    private MapAudioEventListener _mapAudioEventListener;
    /// <summary>
    /// Set only when the intro video is triggered, so that StartAreaAfterIntroVideo takes the
    /// animated first-load path once and then clears it.
    /// </summary>
    private bool _firstLoad;
    private bool _isTimeToShowWheel;
    /// <summary>
    /// Online status captured once in SetupArea. OnReturnOnlineRetry compares the live status
    /// against it to decide whether the map must reload.
    /// </summary>
    private bool _isOnline;
    /// <summary>
    /// Decided in StartAreaAfterIntroVideo and acted on at the end of DoAfterIntroAnim.
    /// </summary>
    private bool _shouldShowSaveBackupPrompt;
    /// <summary>
    /// Guards StartArea so its body runs only on the first call.
    /// </summary>
    private bool _startAreaAlreadyPlayed;
    private EggsFoundBar _eggFoundBar;

    /// <summary>
    /// Grants currency and unlocks one moshling directly in the game model for standalone runs of
    /// this area.
    /// </summary>
    public override void SetupStandaloneParams() {       
        _gameModel.CurrencyModelRox.AddCurrency(999);
        _gameModel.MoshlingLibrary.UnlockNewMoshling(87, _gameModel, true);
    }

    /// <summary>
    /// Appends to the list without clearing it, so it relies on SetupArea calling it once.
    /// </summary>
    private void CreateAllButtonsList() {
        for (int i = 0; i < _sceneMapButtons.Length; i++) {
            _allMapButtons.Add(_sceneMapButtons[i]);
        }
        for (int i = 0; i < _tutoMapButtons.Length; i++) {
            _allMapButtons.Add(_tutoMapButtons[i]);
        }
        _allMapButtons.Add(_codeCrackerButton);
        _allMapButtons.Add(_treasureScannerButton);
        _allMapButtons.Add(_settingsButton);
        _allMapButtons.Add(_wheelButton);
        _allMapButtons.Add(_mailButton);
    }

    /// <summary>
    /// The order matters: the button list must exist before SetOffLineStatus walks it. Mail and
    /// wheel buttons start hidden; SetupDailyWheel may reshow the wheel, and SetupMail shows mail
    /// after the intro animation.
    /// </summary>
    public override void SetupArea() {
        Debug.Log("[MapPlayAreaController] SetupArea ");
        CreateAllButtonsList();
        SetupListeners();
        _playArea.Setup(_gameModel.EggInventory);
        _mailButton.gameObject.SetActive(false);
        _wheelButton.gameObject.SetActive(false);
        // Queued before the online check, so the daily wheel bundle is requested in both online
        // and offline modes.
        AddSetupTask(new BundleDownloadTask(_gameModel, new AssetBundleRequester(AssetBundleType.SCENES, "shared_dailywheel")));
        _isOnline = OffLineController.isOnline;
        SetupDailyWheel();
        // Mail, art competition and hidden egg setup are skipped offline. The buttons and the egg
        // timer receive the matching status in both branches.
        if ( _isOnline ) {
            AddSetupTask(new UpdateMailBoxTask(_gameController.MailBoxController));
            AddSetupTask(new UpdateArtCompetitionTask(_gameModel.GoogenheimModel));
            SetupHiddenEggsOnMap();
            SetOffLineStatus(true);
        }
        else {
            SetOffLineStatus(false);
        }
        base.SetupArea();
    }

    /// <summary>
    /// Each registration here has a counterpart in RemoveListeners or DisposeArea. The casts assume
    /// the scene and tutorial arrays hold MapSceneButton and MapTutorialButton components.
    /// </summary>
    private void SetupListeners() {
        BackButtonManager.Instance.AddReceiver(TryExitGame);

        for (int i = 0; i < _sceneMapButtons.Length; i++) {
            ((MapSceneButton)_sceneMapButtons[i]).AddListener(_gameModel, OpenChosenScene, OnReturnOnlineRetry);
        }
        for (int i = 0; i < _tutoMapButtons.Length; i++) {
            ((MapTutorialButton)_tutoMapButtons[i]).AddListener();
        }

        // Each button takes its action, a key used for its offline state, and the retry callback
        // that may reload the map.
        _codeCrackerButton.AddListener(ShowCodeCracker, "offline_code_cracker", OnReturnOnlineRetry);
        _treasureScannerButton.AddListener(ShowTreasureScanner, "offline_treasure_codescan", OnReturnOnlineRetry);
        _settingsButton.AddListener(ShowSettings, "offline_map_settings", OnReturnOnlineRetry);
        _wheelButton.AddListener(ShowWheel, "offline_map_show_wheel", OnReturnOnlineRetry);
        _mailButton.AddListener(ShowMail, "offline_mailbox", OnReturnOnlineRetry);
        // One listener instance is registered under both event names and must be the same instance
        // detached in RemoveListeners.
        _mapAudioEventListener = new MapAudioEventListener(_playArea);
        Singleton<EventManager>.Instance.AddListener(_mapAudioEventListener, StopMapSfxEvent.NAME);
        Singleton<EventManager>.Instance.AddListener(_mapAudioEventListener, PlayMapSfxEvent.NAME);
    }

    /// <summary>
    /// Runs after the intro animation. A winner popup is created under the mail canvas and receives
    /// this controller.
    /// </summary>
    private void SetupGoogenheimNotifications() {
        _googenCompetitionMapIcon.Init(_gameModel.GoogenheimModel);
        if (_gameModel.GoogenheimModel.competitionModel.isCompetitionWinner) {
            GameObject competitionWinnerPopupPrefabObj = Singleton<AssetBundleLibrary>.Instance.LoadGameObject(AssetBundleType.SCENES, 
                "shared_map", "CompetationWinnerPopup");
            Instantiate(competitionWinnerPopupPrefabObj.GetComponent<CompetitionWinnerPopUpView>(), _mailCanvas.transform).Show(_gameModel, this);
        }
    }

    /// <summary>
    /// The wheel button is only ever switched on here; OnWheelComplete hides it again after a spin.
    /// </summary>
    private void SetupDailyWheel() {
        _isTimeToShowWheel = WheelDateTimeController.IsTimeToShowWheel();
        if (_isTimeToShowWheel) {
            _wheelButton.gameObject.SetActive(true);
        }
    }

    private void SetupHiddenEggsOnMap() {
        for (int i = 0; i < _hiddenEggViews.Length; i++) {
            // Null slots in the serialized array are skipped.
            if (_hiddenEggViews[i] != null) {
                _hiddenEggViews[i].Setup(_gameModel.HiddenEggsModel, _gameController.GetPopUpConstantRatioCanvas());
            }
        }
    }

    /// <summary>
    /// Called with the captured online flag. The loop covers scene, tutorial and fixed buttons
    /// alike.
    /// </summary>
    private void SetOffLineStatus(bool isOnline) {
        Debug.Log("[MapPlayAreaController] SetOffLineStatus");
        for (int i = 0; i < _allMapButtons.Count; i++) {
            _allMapButtons[i].SetOffLineStatus(isOnline);
        }
        _playArea.SetupEggHacthTimer(isOnline);
    }

    /// <summary>
    /// Action executed when the player press the button to retry if playarea is on the back of the queue to reload when he press retry.
    /// </summary>
    private void OnReturnOnlineRetry() {
        Debug.LogWarning("[MoshlingCollectionPlayAreaController] OnReturnOnlineRetry");
        // The map reloads only if connectivity differs from the status captured at setup, so a
        // retry with unchanged status does nothing.
        if ( _isOnline != OffLineController.isOnline ) {
            Singleton<EventManager>.Instance.TriggerEvent(new LoadPlayAreaEvent("force_return_map", null));
        }
    }
   
    private void UpdateMailBoxInfo() {
        if ( _gameController.MailBoxController != null ) {
            _gameController.MailBoxController.UpdateMailBoxInfo((float progress) => { }, () => { });
        }
    }

    public override void StartArea() {
        Debug.LogWarning("[MapPlayAreaController] StartArea");

        // FIRST LOAD ///////////////////////////////
        if ( !_startAreaAlreadyPlayed ) {
            // Set before branching so that later calls to StartArea do nothing, including while
            // the intro video is still playing.
            _startAreaAlreadyPlayed = true;
            // The intro flag is stored in the game model before the video starts; the video
            // receives StartAreaAfterIntroVideo as its completion callback.
            if ( !_gameModel.introPlayed ) {
                _gameModel.introPlayed = true;
                _firstLoad = true;
                Singleton<EventManager>.Instance.TriggerEvent(new PlayFullScreenVideoEvent("Intro.mp4", StartAreaAfterIntroVideo, true, true));
            }
            else {
                StartAreaAfterIntroVideo();
            }
        }
    }

    /// <summary>
    /// Both branches end by showing the play area with DoAfterIntroAnim as the callback, so
    /// post-show steps run in either case.
    /// </summary>
    private void StartAreaAfterIntroVideo() {
        _shouldShowSaveBackupPrompt = false;
        // Offline sessions neither auto-save nor consider the backup prompt.
        if ( _isOnline ) {
            FirebaseUtil.SaveController.AutoSaveUserData();
            if ( ShouldShowSaveBackupPrompt() ) {
                _shouldShowSaveBackupPrompt = true;
            }
        }

        if ( _firstLoad ) {
            Debug.Log("[MapPlayAreaController] _firstLoad");
            _firstLoad = false;

            // On first load, a backup still pending verification also triggers the prompt, in
            // addition to the time-based rule.
            if (_isOnline && FirebaseUtil.AuthController.saveBackupStatus == SaveBackupStatus.PENDING_VERIFICATION ) {
                _shouldShowSaveBackupPrompt = true;
            }
            _playArea.ShowPlayAreaWithAnimation(DoAfterIntroAnim);
        }
        else {
            Debug.Log("[MapPlayAreaController] ShowPlayArea");
            // Email verification is checked only on later loads, not on the first-load path.
            if (_isOnline){
                FirebaseUtil.AuthController.CheckForEmailVerification();
            }
            _playArea.ShowPlayArea(DoAfterIntroAnim);
        }
    }

    /// <summary>
    /// Mail and competition setup run in both online and offline modes. The backup prompt is opened
    /// last, after the other popups are created.
    /// </summary>
    private void DoAfterIntroAnim() {
        Debug.Log("[MapPlayAreaController] DoAfterIntroAnim");
        if (_isOnline) {
            ShowEggsFoundBar();
        }

        SetupMail();
        SetupGoogenheimNotifications();

        if ( _shouldShowSaveBackupPrompt ) {
            ShowBackupSaveView();
        }
    }

    private void ShowEggsFoundBar() {
        Debug.LogWarning("[MapPlayAreaController] ShowEggsFoundBar");      
        // The bar is created only while no instance is held. It destroys its own object once its
        // update display finishes.
        if(_eggFoundBar == null){
            _eggFoundBar = Instantiate(Singleton<AssetBundleLibrary>.Instance.LoadGameObject(AssetBundleType.SCENES,
                "shared_eggcontroller", "EggsFoundBar")).GetComponent<EggsFoundBar>();
            _eggFoundBar.Setup(_gameModel.HiddenEggsModel, _gameController.GetPopUpConstantRatioCanvas());
            _eggFoundBar.ShowEggsBarUpdate(() => {
                Destroy(_eggFoundBar.gameObject);
            });
        }

        Singleton<EventManager>.Instance.TriggerEvent(new TutorialEvent("tutorial_ftu_hiddeneggs"));

        // Highlights are applied one second after the bar appears.
        StartCoroutine(ShowHighlightsHelperOnMapWithDelay(1f));
    }

    private IEnumerator ShowHighlightsHelperOnMapWithDelay(float delay = 1f) {
        yield return new WaitForSeconds(delay);
        SetupHiddenEggHighlightsHelperOnMap(_gameModel.HiddenEggsModel);
    }

    /// <summary>
    /// When the model asks for highlights, the map-wide tutorial fires only the first time. Each
    /// unvisited egg area then switches on the animator bool named by its enum value's ToString, so
    /// animator parameter names must match those enum names exactly.
    /// </summary>
    private void SetupHiddenEggHighlightsHelperOnMap(HiddenEggsModel hiddenEggsModel) {
        if (hiddenEggsModel.ShowHiddenEggHighlightsHelperOnMap()) {
            Debug.Log("[MapPlayAreaController] SetupHiddenEggHighlightsHelperOnMap");
            if (!hiddenEggsModel.hasSeenTutorial) {
                hiddenEggsModel.hasSeenTutorial = true;
                Singleton<EventManager>.Instance.TriggerEvent(new TutorialEvent("tutorial_all_hiddeneggs_on_map_found"));
            }
            List<MapScenesEnum> areasWithEggs = hiddenEggsModel.GetUnvisitedHiddenEggAreas();
            for (int i = 0; i < areasWithEggs.Count; i++) {
                _areaEggHighlight.SetBool(areasWithEggs[i].ToString(), true);
            }
        }
    }

    /// <summary>
    /// Walks the combined list, so it must run while that list still holds the buttons that were
    /// wired.
    /// </summary>
    private void RemoveListeners() {
        for (int i = 0; i < _allMapButtons.Count; i++) {
            _allMapButtons[i].RemoveListeners();
        }
        Singleton<EventManager>.Instance.DetachListener(_mapAudioEventListener, StopMapSfxEvent.NAME);
        Singleton<EventManager>.Instance.DetachListener(_mapAudioEventListener, PlayMapSfxEvent.NAME);
    }
    
    private void DisableAllButtons() {
        for (int i = 0; i < _allMapButtons.Count; i++) {
            _allMapButtons[i].DisableButton();
        }
    }
    
    private void EnableAllButtons() {
        for (int i = 0; i < _allMapButtons.Count; i++) {
            _allMapButtons[i].EnableButton();
        }
    }

    /// <summary>
    /// Opens the opt-in popup on the popup canvas, which destroys itself on close. It then stores
    /// today's date as a short date string, the value ShouldShowSaveBackupPrompt reads back.
    /// </summary>
    private void ShowBackupSaveView() {
        SaveBackupOptInController saveControllerPrefab = Singleton<AssetBundleLibrary>.Instance.LoadGameObject(AssetBundleType.SCENES, "shared_base",
            "SaveOptInController").GetComponent<SaveBackupOptInController>();

        SaveBackupOptInController saveController = Instantiate(saveControllerPrefab, _gameController.GetPopUpConstantRatioCanvas().transform) as SaveBackupOptInController;
        saveController.Setup(() => {
            Destroy(saveController.gameObject);
        }, false);

        PersistanceSystem.PersistData(PersistanceKey.SAVE_BACKUP_LAST_PROMPTED, DateTime.Now.ToShortDateString());
    }

    /// <summary>
    /// Returns true only when backup is DISABLED and more than seven days have passed since the
    /// stored date. The player must also own at least five moshlings or have redeemed any card
    /// code. Example: a date stored on the 1st parses to midnight, so the check passes only after
    /// midnight of the 8th.
    /// </summary>
    private bool ShouldShowSaveBackupPrompt() {
        // The stored short date string is parsed back with DateTime.Parse; the string is written
        // by ShowBackupSaveView.
        bool passed7Days = DateTime.Parse(PersistanceSystem.GetValueFor(PersistanceKey.SAVE_BACKUP_LAST_PROMPTED)).AddDays(DAYS_BETWEEN_BACKUP_REMINDERS) < DateTime.Now;
        bool hasAdequatePossession = false;
        bool isBackupOptOut = FirebaseUtil.AuthController.saveBackupStatus == SaveBackupStatus.DISABLED;

        if (isBackupOptOut && passed7Days) {
            bool hasMoshling = (_gameModel.MoshlingLibrary.GetMoshlingsObtainedAmount() >= 5);
            bool hasRedeemedAnyCardCode = _gameModel.RedeemedCardCodes.Count > 0;

            if (hasMoshling || hasRedeemedAnyCardCode) {
                hasAdequatePossession = true;
            }
        }

        return hasAdequatePossession;
    }

    /// <summary>
    /// This reads the live online status rather than the value captured at setup. The mail button
    /// is shown in both cases.
    /// </summary>
    private void SetupMail() {
        Debug.Log("[MapPlayAreaController] SetupMail");
        _mailButton.gameObject.SetActive(true);
        if ( OffLineController.isOnline ) {
            _gameModel.MoshiMailModel.UpdateHasUnreadMails();

            //Triggers Mail Tutorials - So far we don't have a scenario ether all of them can happen at the same time, that's why we are using else ifs
            if( _gameController.MailBoxController.FriendedController.usersWhoFriendedYou.Count > 0 ) {
                // At most one mail tutorial fires, by priority: friend requests first, then gifts
                // (the Googenheim gift or a generic gift), then unread mail.
                Singleton<EventManager>.Instance.TriggerEvent(new TutorialEvent("tutorial_mailbox_friendedtab_friended"));
            }
            else if ( _gameModel.InventoryModel.GiftInbox.Count > 0 ) {           
                if (_gameController.MailBoxController.GiftingController.HasGoogenheimGift()){
                    Singleton<EventManager>.Instance.TriggerEvent(new TutorialEvent("tutorial_googenheim_pic_of_week"));
                }
                else {
                    Singleton<EventManager>.Instance.TriggerEvent(new TutorialEvent("tutorial_gifting_gift_received"));
                }
            }
            else if(_gameModel.MoshiMailModel.HasUnreadMails ) {
                Singleton<EventManager>.Instance.TriggerEvent(new TutorialEvent("tutorial_youve_got_mail"));
            }
            
            RefreshMailButton();
        }
        else {
            // Offline, the notification button goes into offline mode and is not refreshed.
            _mailNotificationButton.SetOffLineMode();
        }       
    }

    /// <summary>
    /// Map buttons stay disabled until the wheel calls OnWheelComplete.
    /// </summary>
    private void ShowWheel() {
        DisableAllButtons();

        Canvas container = _gameController.GetPopUpConstantRatioCanvas();
        // Points the popup canvas at the main camera before the wheel is placed under it.
        container.worldCamera = Camera.main;
        GameObject bonusPrefab = Singleton<AssetBundleLibrary>.Instance.LoadGameObject(AssetBundleType.SCENES, "shared_dailywheel", "dailywheelsystem");
        Instantiate(bonusPrefab.GetComponent<DailyWheelPlayAreaController>(), container.transform).Init(_gameModel, OnWheelComplete);
    }

    /// <summary>
    /// Re-enables buttons, hides the wheel button so it cannot be spun again in this session, and
    /// reshows the play area without a callback.
    /// </summary>
    private void OnWheelComplete() {
        EnableAllButtons();

        _wheelButton.gameObject.SetActive(false);
        _playArea.ShowPlayArea(null);
    }

    /// <summary>
    /// Buttons are disabled before the load event and are not re-enabled in this controller.
    /// </summary>
    private void OpenChosenScene(string sceneName) {
        DisableAllButtons();
        LoadPlayAreaEvent loadPlayAreaEvent = new LoadPlayAreaEvent(sceneName, null);
        Singleton<EventManager>.Instance.TriggerEvent(loadPlayAreaEvent);
    }

    private void ShowMail() {
        // Both the previous and the current status must be online. Otherwise an offline event is
        // raised whose callbacks both run the reload check.
        if ( OffLineController.previousIsOnlineStatus && OffLineController.isOnline ) {
            DisableAllButtons();
            Singleton<EventManager>.Instance.TriggerEvent(new ShowMailPopUpEvent(() => {
                EnableAllButtons();
                RefreshMailButton();
            }));
        }
        else {
            // This path does not disable the map buttons.
            Singleton<EventManager>.Instance.TriggerEvent(new OffLineEvent("offline_mailbox", OnReturnOnlineRetry, OnReturnOnlineRetry));
        }
    }

    private void RefreshMailButton() {
        _mailNotificationButton.Refresh(_gameModel, _gameController.MailBoxController.FriendedController);
    }

    private void ShowTreasureScanner() {
        DisableAllButtons();

        Canvas container = _gameController.GetPopUpConstantRatioCanvas();
        container.worldCamera = Camera.main;
        GameObject pedestalPrefab = Singleton<AssetBundleLibrary>.Instance.LoadGameObject(AssetBundleType.SCENES,
            "shared_treasurescanner", "ScanWindowView");
        ScanWindowView svw = Instantiate(pedestalPrefab.GetComponent<ScanWindowView>(), container.transform);
        svw.Init(_gameController.GameModel, _gameController.MailBoxController.FriendedController, () => {
            EnableAllButtons();
        });
    }

    private void ShowCodeCracker() {
        DisableAllButtons();
        Singleton<EventManager>.Instance.TriggerEvent(new ShowCodeEntryEvent(() => {
            EnableAllButtons();
        }));
    }

    /// <summary>
    /// On close the settings view is deactivated rather than destroyed. The adopted moshling's code
    /// is passed to it at creation.
    /// </summary>
    private void ShowSettings() {
        DisableAllButtons();       
        GameObject settingsPrefab = Singleton<AssetBundleLibrary>.Instance.LoadGameObject(AssetBundleType.SCENES, "shared_map", "Settings");
        SettingsView settingsViewInstance = Instantiate(settingsPrefab.GetComponent<SettingsView>(), _mapCanvas.transform);
        settingsViewInstance.gameObject.SetActive(true);
        settingsViewInstance.Setup(_gameModel, 
            _gameModel.MoshlingLibrary.GetAdoptedMoshling().moshlingInfo.code, 
            () => {
            EnableAllButtons();
            settingsViewInstance.gameObject.SetActive(false);
        }, _gameController.GetPopUpConstantRatioCanvas());
    }

    private void ShowZoo() {
        LoadPlayAreaEvent loadPlayAreaEvent = new LoadPlayAreaEvent("MoshlingCollection", new object[] { null, "Map" });
        Singleton<EventManager>.Instance.TriggerEvent(loadPlayAreaEvent);
    }

    /// <summary>
    /// Registered with the back button manager in SetupListeners; buttons stay disabled while the
    /// exit confirmation is shown.
    /// </summary>
    private void TryExitGame() {
        DisableAllButtons();
        _exitview.Show(() => {
            EnableAllButtons();
        });
    }

    /// <summary>
    /// The eggs bar is destroyed only if it still exists. Removing the back-button receiver
    /// requires the same TryExitGame method group that was added.
    /// </summary>
    public override void DisposeArea() {
        if (_eggFoundBar != null) {
            _eggFoundBar.Destroy();
        }
        RemoveListeners();
		BackButtonManager.Instance.RemoveReceiver(TryExitGame);
    }

}

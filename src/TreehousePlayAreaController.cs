/*
 * Runs the treehouse play area. SetupArea reads the scene parameters: an optional visiting-house
 * result, the previous scene name, and an optional gift room request with its parameters. It then
 * chooses the player's own model or a read-only visiting model, queues asset bundle downloads and
 * setup tasks, and hands over to the base class. After loading, HandleLoadComplete and StartArea
 * set up music, the home inventory, the mailbox and the UI. The controller also listens on
 * EventManager for room taps, exits, loaded rooms and spinner requests. Upper rooms go to
 * TreehouseRoomController, while coroutines load the kitchen, entrance hall and gift room prefabs
 * from bundles and finish by raising a RoomLoadedEvent. _currrentRoomLoaded records which room is
 * open, so HandleExitRoom and DisposeArea know what to unload.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

public class TreehousePlayAreaController : AbstractPlayAreaInterface, IEventListener
{
    [SerializeField]
    private AudioClip _bgm;

    [SerializeField]
    private TreehouseUI _treehouseUI;

    [SerializeField]
    private Transform _popUpTarget;

    [SerializeField]
    private LockedRoomPopUpView _lockedRoomPopUpViewPrefab;

    [SerializeField]
    private GameObject _loadingSpinner;

    [HeaderAttribute("House")]
    [SerializeField]
    private GameObject _houseContainer;
    private HouseView _specialHouseView;

    [SerializeField]
    private TreehousePooController _teehousePooController;

    [HeaderAttribute("Room")]
    [SerializeField]
    private GameObject _roomContainer;

    [SerializeField]
    private TreehouseRoomController _treehouseRoomController;

    [HeaderAttribute("GroundsRooms")]
    [SerializeField]
    private GameObject _groundRoomsContainer;

    [HeaderAttribute("MoshiMail")]
    [SerializeField]
    private MailBoxButtonView _mailBoxButtonView;

    [HeaderAttribute("Home Selection Inventory")]
    [SerializeField]
    private InventoryView _inventoryView;

    [SerializeField]
    private HomeInventoryButton _homeInventoryButton;

    /// <summary>
    /// Assigned only through SetHouseViewInstance. HandleLoadComplete, SetOffLineStatus and
    /// HandleExitRoom all use it, so it must be set before they run.
    /// </summary>
    private HouseView _houseView;
    private HouseType _houseType;
    private TreehouseModel _treehouseModel;
    private MonstarModel _monstarModel;
    private MoshlingLibrary _moshlingLibrary;
    private MoshlingNeedsModel _moshlingNeedsModel;

    /// <summary>
    /// Holds the room that is open, or NONE after HandleExitRoom. SetupArea presets it to GIFT_ROOM
    /// when the scene parameters ask for the gift room.
    /// </summary>
    private TreehouseRoomType _currrentRoomLoaded;
    private KitchenView _kitchenView;
    private EntranceHallView _entranceHallView;
    private GiftRoomView _giftRoomView;

    /// <summary>
    /// When true, HandleLoadComplete opens the gift room straight away and StartArea skips the
    /// blueprint UI.
    /// </summary>
    private bool _gotoGiftRoom;
    /// <summary>
    /// Passed to GiftRoomView.Setup and cleared once the gift room has loaded, so it applies to one
    /// visit only.
    /// </summary>
    private string _giftRoomParams;
    private string _previousScene;

    public override void SetupArea()
    {
        // The game model's library is the default; SetupForReadOnlyVisitingHouse replaces it when
        // a visiting result is passed in.
        _moshlingLibrary = _gameModel.MoshlingLibrary;

        // These are reset on every setup, so values from an earlier entry do not carry over.
        _gotoGiftRoom = false;
        _giftRoomParams = "";
        _previousScene = "";
        // The layout read here is: [0] an optional VisitingDataCloudResult, [1] the previous scene
        // name, [2] the string "GiftRoomView" to open the gift room, and [3] the gift room
        // parameters. ExitTreehouse builds its parameters in this same shape.
        if (_sceneParams != null)
        {
            if (_sceneParams[0] != null)
            {
                VisitingDataCloudResult visitingDataCloudResult = _sceneParams[0] as VisitingDataCloudResult;
                if (visitingDataCloudResult != null)
                {
                    // This assigns _treehouseModel, so the block below that loads the player's own
                    // model is skipped for a visit.
                    SetupForReadOnlyVisitingHouse(visitingDataCloudResult);
                }
            }

            if(_sceneParams.Length>=2)
            {
                if(_sceneParams[1]!=null)
                {
                    _previousScene = _sceneParams[1].ToString();
                }
            }

            if (_sceneParams.Length>=3)
            {
                if (_sceneParams[2] != null)
                {
                    if (_sceneParams[2].ToString() == "GiftRoomView")
                    {
                        _currrentRoomLoaded = TreehouseRoomType.GIFT_ROOM;
                        _gotoGiftRoom = true;
                        if (_sceneParams.Length >= 4)
                        {
                            if (_sceneParams[3] != null)
                            {
                                _giftRoomParams = _sceneParams[3].ToString();
                            }
                        }
                    }
                }
            }
        }

        // When visiting, this block does not run. The poo controller is then not set up and
        // _moshlingNeedsModel stays unset, and UpdateAllDisplayNotifications skips both when
        // IsVisiting is true.
        if (_treehouseModel == null)
        {
            _treehouseModel = _gameModel.TreehouseModel;
            // The stored colour string is parsed as an integer and cast to HouseType.
            _houseType = (HouseType)int.Parse(PersistanceSystem.GetValueFor(PersistanceKey.EQUIPPED_HOME_COLOUR));
            _teehousePooController.Setup(_treehouseModel);
            _moshlingNeedsModel = _treehouseModel.needsModel;
            _monstarModel = _gameModel.MonstarModel;
        }

        // All three containers are active during setup. HandleExitRoom and the room loaders later
        // switch them per view.
        _roomContainer.SetActive(true);
        _houseContainer.SetActive(true);
        _groundRoomsContainer.SetActive(true);

        _treehouseRoomController.Setup(_gameModel, _treehouseModel, _moshlingLibrary, _gameModel.InventoryModel, _gameModel.LockedContentManager, _gameModel.HappinessModel);

        UpdateAllDisplayNotifications();

        SetupEvents();

        // Tasks are only queued here. base.SetupArea is called at the end, after every task has
        // been added.
        AddSetupTask(new GroupBundleDownloadTask(_gameModel, AssetBundleType.ITEMS, 
            new List<string>
            {
                "items-floorthumbnails",
                "items-wallthumbnails",
                "items-floorplaced",
            }));
        AddSetupTask(new BundleDownloadTask(_gameModel, new AssetBundleRequester(AssetBundleType.ITEMS, "items-wallplaced")));
        AddSetupTask(new BundleDownloadTask(_gameModel, new AssetBundleRequester(AssetBundleType.MOSHLING, "glumps")));
        AddSetupTask(new BundleDownloadTask(_gameModel, new AssetBundleRequester(AssetBundleType.SCENES, "shared_dailywheel")));

        // Collects the bundle filename for each moshling placed in any room, plus the favourite
        // moshling. Duplicates are kept, so an id placed in two rooms adds its filename twice.
        var moshlingFilenames = new List<string>();
        var moshlingIdsInUse = new List<int>();
        foreach (var room in _treehouseModel.moshlingsInRooms)
        {
            moshlingIdsInUse.AddRange(room.Value);
        }
        for (int i = 0; i < moshlingIdsInUse.Count; i++)
        {
            moshlingFilenames.Add(_moshlingLibrary.GetMoshlingInfo(moshlingIdsInUse[i]).filename);
        }

        moshlingFilenames.Add(_treehouseModel.FavouriteMoshling.moshlingInfo.filename);
        AddSetupTask(new GroupBundleDownloadTask(_gameModel, AssetBundleType.MOSHLING, moshlingFilenames));

        AddSetupTask(new UpdateMailBoxTask(_gameController.MailBoxController));

        DownloadHouseBundleTask();

        base.SetupArea();
    }

    private void DownloadHouseBundleTask()
    {
        string houseBundleName;
        HouseType[] colouredHouses = new HouseType[] { HouseType.Red, HouseType.Blue, HouseType.Purple };
        // Red, Blue and Purple share the "House_Colored" bundle. Any other type uses "House_" plus
        // the enum name; for a type named X, "house_x" is downloaded.
        if (!Array.Exists(colouredHouses, element => element == _houseType))
            houseBundleName = string.Format("House_{0}", _houseType.ToString());
        else
            houseBundleName = "House_Colored";

        AddSetupTask(new BundleDownloadTask(_gameModel, new AssetBundleRequester(AssetBundleType.HOUSES, houseBundleName.ToLower())));
        // SetupHouseViewTask receives this controller and the bundle name in its original letter
        // case; only the download request uses the lowercased name.
        AddSetupTask(new SetupHouseViewTask(this, houseBundleName));
    }

    private void UpdateAllDisplayNotifications()
    {
        // The owner's own house refreshes poo and moshling needs. A visit skips this because those
        // parts are not set up for visiting models.
        if (!_treehouseModel.IsVisiting)
        {
            _teehousePooController.UpdateHousePoo();
            _moshlingNeedsModel.UpdateMoshlingNeeds();
        }
    }

    /// <summary>
    /// Swaps the library and the treehouse model for versions built from the visited player's data.
    /// The library is initialised and its favourite set before the later lookups that take the
    /// library as an argument. The house type and monstar model also come from the visit data
    /// instead of local storage.
    /// </summary>
    private void SetupForReadOnlyVisitingHouse(VisitingDataCloudResult visitingDataCloudResult)
    {
        Debug.Log("[TreehousePlayAreaController] SetupForReadOnlyVisitingHouse");

        _moshlingLibrary = new VisitingMoshlingLibrary(visitingDataCloudResult.CustomMoshlings, visitingDataCloudResult.FavoriteMoshling);
        _moshlingLibrary.Init(visitingDataCloudResult.MoshlingData);

        MoshlingModel adoptedMoshling = VisitingDataCloudResult.GetVisitingAdoptedMoshling(_moshlingLibrary, visitingDataCloudResult.CustomMoshlingCode);
        _moshlingLibrary.InitFavouriteMoshling(adoptedMoshling);

        MoshlingModel chosenFavoriteMoshling = VisitingDataCloudResult.GetVisitingHouseFavoriteMoshling(_moshlingLibrary, visitingDataCloudResult.FavoriteMoshling, visitingDataCloudResult.CustomMoshlingCode);

        VisitingTreehouseModel visitingTreehouseModel = new VisitingTreehouseModel(visitingDataCloudResult.TreehouseModel, visitingDataCloudResult.TreehouseMoshlings, adoptedMoshling.moshlingInfo.moshlingID, _gameModel.InventoryModel, _moshlingLibrary);
        visitingTreehouseModel.SetupVisitingInfo(chosenFavoriteMoshling, visitingDataCloudResult.TotalFloors, adoptedMoshling);

        _treehouseModel = visitingTreehouseModel;

        // EquippedHomeColour is a string, parsed the same way as the locally stored colour.
        _houseType = (HouseType)int.Parse(visitingDataCloudResult.EquippedHomeColour);
        _monstarModel = visitingDataCloudResult.MonstarModel;
    }

    public override void HandleLoadComplete()
    {
        EventManager.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.MUSIC, _bgm, 0.3f));

        // _houseView must already be set through SetHouseViewInstance; both this line's inventory
        // setup and the next call rely on the house being ready.
        SetupHomeChangeInventory();
        _houseView.UpdateAllRoomsPreviews();

        if(!_treehouseModel.IsVisiting)
            SetupMailBox();
        else
            _mailBoxButtonView.gameObject.SetActive(false);

        // Opens the gift room requested by the scene parameters. The UI below is set up and
        // hidden, and HandleRoomFinishedLoading switches to the room UI once the room arrives.
        if (_gotoGiftRoom == true)
        {
            HandleEnterGroundRoom(TreehouseRoomType.GIFT_ROOM);
        }

        _treehouseUI.Setup(_moshlingLibrary, _treehouseModel.IsVisiting, _previousScene);
        _treehouseUI.HideAllUI();
    }

    public override void StartArea()
    {
        bool isOnlineOffLineStatus = OffLineController.isOnline;
        SetOffLineStatus(isOnlineOffLineStatus);

        // The favourite moshling's name is supplied through a lambda, so it is read when the
        // tutorial asks for its parameters.
        if (!_treehouseModel.IsVisiting)
            EventManager.Instance.TriggerEvent(new TutorialEvent("tutorial_treehouse_exterior_intro", () => new object[] { _treehouseModel.FavouriteMoshling.moshlingInfo.moshlingName }, null, false, false, 5f, true));

        // The mailbox shows unread when there is unread mail or any gift waiting in the inbox.
        if(!_treehouseModel.IsVisiting)
            _mailBoxButtonView.HasUnreadMail((_gameModel.MoshiMailModel.HasUnreadMails || _gameModel.InventoryModel.GiftInbox.Count>0));

        if (_gotoGiftRoom == false)
        {
            _treehouseUI.SetUIForBluePrintView();
        }
    }

    /// <summary>
    /// Used as both callbacks of each OffLineEvent raised here. It closes any open room, returns to
    /// the house view, and reapplies the current online state to the buttons and house.
    /// </summary>
    private void OnReturnOnlineRetry()
    {
        Debug.LogWarning("[TreehousePlayAreaController] OnReturnOnlineRetry");

        bool isOnlineOffLineStatus = OffLineController.isOnline;

        HandleExitRoom();
        SetOffLineStatus(isOnlineOffLineStatus);
    }

    private void SetOffLineStatus(bool isOnline)
    {
        Debug.Log("[TreehousePlayAreaController] SetOffLineStatus");

        _homeInventoryButton.SetOffLineStatus(isOnline);
        _mailBoxButtonView.SetOffLineStatus(isOnline);
        _houseView.SetOffLineStatus(isOnline);
    }

    public override void UpdateArea()
    {
        // Forwards to the room controller, if one is assigned.
        if(_treehouseRoomController!=null)
        {
            _treehouseRoomController.UpdateArea();
        }
    }

    public void SetHouseViewInstance(HouseView view)
    {
        _houseView = view;
        _houseView.Setup(_treehouseModel.IsVisiting, _houseType, _treehouseModel.FavouriteMoshling, _treehouseModel, _moshlingLibrary, _gameModel.InventoryModel);
    }

    /// <summary>
    /// The button is hidden when there are no mails at all, but its click handler is still
    /// attached.
    /// </summary>
    private void SetupMailBox()
    {
        _gameModel.MoshiMailModel.UpdateHasUnreadMails();        
        if (_gameModel.MoshiMailModel.TotalMails == 0)
        {
            _mailBoxButtonView.gameObject.SetActive(false);
        }

        _mailBoxButtonView.EnableOnClick(OnMailBoxPressed);
    }

    private void OnMailBoxPressed()
    {
        // The mail popup opens only when both the previous and the current status are online.
        // Otherwise an offline prompt appears with a retry.
        if(OffLineController.previousIsOnlineStatus && OffLineController.isOnline)
        {
            EventManager.Instance.TriggerEvent(new ShowMailPopUpEvent(OnMailPopUpClosed));
        }
        else
        {
            EventManager.Instance.TriggerEvent(new OffLineEvent("offline_mailbox", OnReturnOnlineRetry, OnReturnOnlineRetry));
        }
    }

    private void OnMailPopUpClosed()
    {
        _mailBoxButtonView.HasUnreadMail(_gameModel.MoshiMailModel.HasUnreadMails || _gameModel.InventoryModel.GiftInbox.Count > 0);
    }

    private void SetupEvents()
    {
        EventManager eventManager = EventManager.Instance;
        eventManager.AddListener(this, "TreehouseTapOnRoomEvent", EventListenerGroupEnums.None);
        eventManager.AddListener(this, "ExitRoomEvent", EventListenerGroupEnums.None);
        eventManager.AddListener(this, "ExitTreehouseEvent", EventListenerGroupEnums.None);
        eventManager.AddListener(this, "RoomLoadedEvent", EventListenerGroupEnums.None);
        eventManager.AddListener(this, "TreehouseShowLoaderSpinnerEvent", EventListenerGroupEnums.None);
    }

    /// <summary>
    /// Dispatches on the event name for the five events registered in SetupEvents. It returns false
    /// for every event.
    /// </summary>
    public bool HandleEvent(IEvent evt)
    {
        string name = evt.GetName();
        switch (name)
        {
            case "TreehouseTapOnRoomEvent":
                HandleEnterRoom(evt as TreehouseTapOnRoomEvent);
                break;
            case "ExitRoomEvent":
                HandleExitRoom();
                break;
            case "ExitTreehouseEvent":
                ExitTreehouse(evt as ExitTreehouseEvent);
                break;
            case "RoomLoadedEvent":
                HandleRoomFinishedLoading(evt as RoomLoadedEvent);
                break;
            case "TreehouseShowLoaderSpinnerEvent":
                TreehouseShowLoaderSpinnerEvent showLoaderEvent = evt as TreehouseShowLoaderSpinnerEvent;
                ShowLoaderSpinner(showLoaderEvent.isVisible);
                break;
        }
        return false;
    }

    private void ShowLoaderSpinner(bool isVisible)
    {
        _loadingSpinner.gameObject.SetActive(isVisible);
    }

    private void HandleEnterRoom(TreehouseTapOnRoomEvent treehouseTapOnRoomEvent)
    {
        // The inventory is closed and all UI is hidden before any room loads.
        _homeInventoryButton.ForceClose();
        _treehouseUI.HideAllUI();
        
        // The type is recorded before branching, and HandleExitRoom later unloads by this value.
        _currrentRoomLoaded = treehouseTapOnRoomEvent.roomType;

        if (treehouseTapOnRoomEvent.roomType == TreehouseRoomType.UPPER_ROOM)
        {
            HandleEnterUpperRoom(treehouseTapOnRoomEvent.roomIndex, treehouseTapOnRoomEvent.roomLockStatus, treehouseTapOnRoomEvent.moshlingsRequired);
        }
        else
        {
            EventManager.Instance.TriggerEvent(new AnalyticViewEvent("treehouse_" + treehouseTapOnRoomEvent.roomType.ToString(), true));
            HandleEnterGroundRoom(treehouseTapOnRoomEvent.roomType);
        }
    }

    /// <summary>
    /// Only KITCHEN, ENTRANCE_HALL and GIFT_ROOM do anything here. The gift room also needs both
    /// online checks to pass.
    /// </summary>
    private void HandleEnterGroundRoom(TreehouseRoomType roomType)
    {
        switch (roomType)
        {
            case TreehouseRoomType.KITCHEN:
                StartCoroutine(LoadKitchen());
                break;
            case TreehouseRoomType.ENTRANCE_HALL:
                StartCoroutine(LoadEntranceHall());
                break;
            case TreehouseRoomType.GIFT_ROOM:
                if (OffLineController.previousIsOnlineStatus && OffLineController.isOnline)
                    StartCoroutine(LoadGiftRoom());
                else
                    EventManager.Instance.TriggerEvent(new OffLineEvent("offline_treehouse_gifts", OnReturnOnlineRetry, OnReturnOnlineRetry));
                break;
        }
    }

    /// <summary>
    /// Shows the spinner, hides the upper-room container and shows the ground-room container. The
    /// house container stays visible until HandleRoomFinishedLoading hides it.
    /// </summary>
    private void PrepareGroundRoom()
    {
        ShowLoaderSpinner(true);
        _roomContainer.SetActive(false);
        _groundRoomsContainer.SetActive(true);
    }

    /// <summary>
    /// Yielding 0 waits one frame, so the request is polled once per frame until done. The prefab
    /// is then instantiated under the ground-room container and set up after a short wait. The
    /// closing RoomLoadedEvent reaches this controller's own listener, which hides the spinner and
    /// the house.
    /// </summary>
    private IEnumerator LoadKitchen()
    {
        PrepareGroundRoom();
        AssetBundleRequest kitchenViewPrefabRequest = Singleton<AssetBundleLibrary>.Instance.LoadGameObjectAsync(AssetBundleType.SCENES, "shared_treehouse_kitchen", "KitchenView");
        while (!kitchenViewPrefabRequest.isDone)
        {
            yield return 0;
        }

        KitchenView kitchenViewPrefab = (kitchenViewPrefabRequest.asset as GameObject).GetComponent<KitchenView>();
        _kitchenView = Instantiate(kitchenViewPrefab, _groundRoomsContainer.transform);

        yield return new WaitForSeconds(0.05f);

        _kitchenView.Setup(_monstarModel, _treehouseModel, _treehouseUI);

        EventManager.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.KitchenEntered, new Dictionary<string, object>(), null));

        EventManager.Instance.TriggerEvent(new RoomLoadedEvent(TreehouseRoomType.KITCHEN));
    }

    /// <summary>
    /// Follows the same steps as LoadKitchen, but also hands the entrance hall the background music
    /// clip and the game controller.
    /// </summary>
    private IEnumerator LoadEntranceHall()
    {
        PrepareGroundRoom();
        AssetBundleRequest entranceHallViewPrefabRequest = Singleton<AssetBundleLibrary>.Instance.LoadGameObjectAsync(AssetBundleType.SCENES, "shared_treehouse_hall", "EntranceHallView");
        while (!entranceHallViewPrefabRequest.isDone)
        {
            yield return 0;
        }

        EntranceHallView entranceHallViewPrefab = (entranceHallViewPrefabRequest.asset as GameObject).GetComponent<EntranceHallView>();
        _entranceHallView = Instantiate(entranceHallViewPrefab, _groundRoomsContainer.transform);

        yield return new WaitForSeconds(0.05f);
        _entranceHallView.Setup(_treehouseModel, _monstarModel, _gameModel.HiddenEggsModel, _treehouseUI, _bgm, _gameController);

        EventManager.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.EntranceHallEntered, new Dictionary<string, object>(), null));

        EventManager.Instance.TriggerEvent(new RoomLoadedEvent(TreehouseRoomType.ENTRANCE_HALL));
    }

    /// <summary>
    /// Follows the same steps as LoadKitchen. The gift room is given the pending parameters, which
    /// are cleared after its RoomLoadedEvent is raised.
    /// </summary>
    private IEnumerator LoadGiftRoom()
    {
        PrepareGroundRoom();
        AssetBundleRequest giftRoomPrefabRequest = Singleton<AssetBundleLibrary>.Instance.LoadGameObjectAsync(AssetBundleType.SCENES, "shared_treehouse_giftroom", "GiftRoomView");
        while (!giftRoomPrefabRequest.isDone)
        {
            yield return 0;
        }

        GiftRoomView giftRoomPrefab = (giftRoomPrefabRequest.asset as GameObject).GetComponent<GiftRoomView>();
        _giftRoomView = Instantiate(giftRoomPrefab, _groundRoomsContainer.transform);

        yield return new WaitForSeconds(0.05f);
        _giftRoomView.Setup(_gameController, _gameModel, FirebaseUtil.GiftController, _treehouseUI, _giftRoomParams);

        EventManager.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.GiftRoomEntered, new Dictionary<string, object>(), null));

        EventManager.Instance.TriggerEvent(new RoomLoadedEvent(TreehouseRoomType.GIFT_ROOM));
        _giftRoomParams = "";
    }

    private void HandleEnterUpperRoom(int roomIndex, RoomLockStatus roomLockStatus, int moshlingsRequired)
    {
        // Open rooms are loaded by TreehouseRoomController. The spinner stays on until a
        // RoomLoadedEvent is handled.
        if (roomLockStatus == RoomLockStatus.OPEN)
        {
            if (_treehouseRoomController != null)
            {
                ShowLoaderSpinner(true);
                _groundRoomsContainer.SetActive(false);
                _roomContainer.SetActive(true);
                _treehouseRoomController.LoadRoom(roomIndex);
                EventManager.Instance.TriggerEvent(new AnalyticViewEvent("treehouse_room_" + roomIndex, true));
            }
        }
        else
        {
            // Visitors get no lock message; in every locked case the UI returns to the blueprint
            // view.
            if(!_treehouseModel.IsVisiting)
            {
                if (roomLockStatus == RoomLockStatus.MOSHLINGS)
                {
                    EventManager.Instance.TriggerEvent(new TutorialEvent("tutorial_treehouse_roomlock_moshlings", null, null, false, false, 5f, true));
                    int moshlingsObtained = _moshlingLibrary.GetMoshlingsObtainedAmount();
                    LockedRoomPopUpView lockPopUp = Instantiate(_lockedRoomPopUpViewPrefab, _popUpTarget.transform);
                    // Shows how many moshlings are still missing: with 10 required and 7 obtained,
                    // the popup receives 3.
                    lockPopUp.Setup(moshlingsRequired - moshlingsObtained);
                }
                else
                {
                    EventManager.Instance.TriggerEvent(new TutorialEvent("tutorial_treehouse_roomlock_members", null, null, false, false, 5f, true));
                }
            }
            _treehouseUI.SetUIForBluePrintView();
        }
    }

    private void HandleRoomFinishedLoading(RoomLoadedEvent roomLoadedEvent)
    {
        // Runs for every RoomLoadedEvent. The spinner and the house are hidden for any room type,
        // but only the four listed types switch the UI to room view.
        ShowLoaderSpinner(false);
        _houseContainer.SetActive(false);

        TreehouseRoomType roomType = roomLoadedEvent.roomType;
        switch (roomType)
        {
            case TreehouseRoomType.UPPER_ROOM:
            case TreehouseRoomType.KITCHEN:
            case TreehouseRoomType.ENTRANCE_HALL:
            case TreehouseRoomType.GIFT_ROOM:
                _treehouseUI.SetUIForRoomView(false, false);
                break;
        }
    }

    /// <summary>
    /// Returns to the house view. When called from DisposeArea, it skips the refresh of
    /// notifications and previews and the final blueprint UI. It still sends the closing analytic
    /// and unloads whichever room _currrentRoomLoaded names.
    /// </summary>
    private void HandleExitRoom(bool isCalledFromDispose=false)
    {
        _treehouseUI.HideAllUI();
        _houseContainer.SetActive(true);

        _roomContainer.SetActive(false);
        _groundRoomsContainer.SetActive(false);

        if(!isCalledFromDispose)
        {
            UpdateAllDisplayNotifications();
            _houseView.UpdateAllRoomsPreviews();
        }

        if (_currrentRoomLoaded == TreehouseRoomType.UPPER_ROOM)
        {
            // Upper rooms report the room index from the model; ground rooms report by their type
            // name, matching the names used on entry.
            EventManager.Instance.TriggerEvent(new AnalyticViewEvent("treehouse_room_" + _treehouseModel.currentRoomIndex, false));
        }
        else
        {
            EventManager.Instance.TriggerEvent(new AnalyticViewEvent("treehouse_" + _currrentRoomLoaded.ToString(), false));
        }

        switch (_currrentRoomLoaded)
        {
            case TreehouseRoomType.UPPER_ROOM:
                _treehouseRoomController.UnLoadRoom();
                break;

            case TreehouseRoomType.KITCHEN:
                if (_kitchenView != null)
                {
                    Destroy(_kitchenView.gameObject);
                }
                break;
            case TreehouseRoomType.ENTRANCE_HALL:
                if (_entranceHallView != null)
                {
                    Destroy(_entranceHallView.gameObject);
                }
                break;
            case TreehouseRoomType.GIFT_ROOM:
                if (_giftRoomView != null)
                {
                    // The gift room is disposed before its GameObject is destroyed.
                    _giftRoomView.Dispose();
                    Destroy(_giftRoomView.gameObject);
                }
                break;
        }
        // Reset so that a later exit finds no room to unload.
        _currrentRoomLoaded = TreehouseRoomType.NONE;

        if(!isCalledFromDispose)
            _treehouseUI.SetUIForBluePrintView();

        // Called after the room views have been destroyed.
        Resources.UnloadUnusedAssets();
    }

    private void ExitTreehouse(ExitTreehouseEvent exitTreehouseEvent)
    {
        // Sends null as the visiting slot and "Treehouse" as the previous scene, the same layout
        // SetupArea reads.
        EventManager.Instance.TriggerEvent(new LoadPlayAreaEvent(exitTreehouseEvent.sceneToLoad, new object[] { null, "Treehouse" }));
    }

    public override void DisposeArea()
    {
        // Passes the dispose flag, so room views are torn down without refreshing the house or
        // restoring the blueprint UI.
        HandleExitRoom(isCalledFromDispose:true);

        _treehouseUI.Dispose();
        _homeInventoryButton.Button.onClick.RemoveAllListeners();
        _treehouseRoomController.DisposeArea();
        _mailBoxButtonView.DisableOnClick();

        EventManager eventManager = EventManager.Instance;
        // Detaches the same five listeners that SetupEvents added.
        eventManager.DetachListener(this, "TreehouseTapOnRoomEvent");
        eventManager.DetachListener(this, "ExitRoomEvent");
        eventManager.DetachListener(this, "ExitTreehouseEvent");
        eventManager.DetachListener(this, "RoomLoadedEvent");
        eventManager.DetachListener(this, "TreehouseShowLoaderSpinnerEvent");
    }

    #region HomesInventory
    /// <summary>
    /// The home change inventory appears only for the owner with more than one home colour item;
    /// otherwise both the inventory and its button are hidden. The completion listener is added
    /// before Setup so that HandleInventorySetupComplete receives onSetupComplete.
    /// </summary>
    private void SetupHomeChangeInventory()
    {
        List<ItemModel> housesBought = GetAllHousesInInventory();
        if (housesBought.Count > 1 && _treehouseModel.IsVisiting==false)
        {
            _inventoryView.gameObject.SetActive(true);
            _inventoryView.onSetupComplete.AddListener(HandleInventorySetupComplete);
            _inventoryView.Setup(_gameModel, _gameModel.InventoryModel, new List<InventoryType>{ InventoryType.HOMES }, HideEquipedHouseFromInventory(housesBought),true);
        }
        else
        {
            _inventoryView.gameObject.SetActive(false);
            _homeInventoryButton.gameObject.SetActive(false);
        }
    }

    private List<ItemModel> GetAllHousesInInventory()
    {
        return _gameModel.InventoryModel.items[ItemType.HOME_UPGRADE_COLOUR];
    }

    /// <summary>
    /// Builds a filter of every bought home's item id except the equipped one. For example, ids 1,
    /// 2 and 3 with 2 equipped give {1, 3}. Item ids are compared directly with the stored equipped
    /// colour value.
    /// </summary>
    private InventoryFilter HideEquipedHouseFromInventory(List<ItemModel> housesBought)
    {
        InventoryFilter inventoryFilter = new InventoryFilter();

        List<int> itemIds = new List<int>();
        int currentEquippedHomeType = Int32.Parse(PersistanceSystem.GetValueFor(PersistanceKey.EQUIPPED_HOME_COLOUR));

        int id;
        for (int i = 0; i < housesBought.Count; i++)
        {
            id = housesBought[i].itemID;
            if (id != currentEquippedHomeType)
                itemIds.Add(id);
        }

        inventoryFilter.AddFilter(InventoryType.HOMES, InventoryFilterType.SPECIFIC_IDS, itemIds);

        return inventoryFilter;
    }

    private void HandleInventorySetupComplete()
    {
        // Removes itself, so the button is wired only once. It then detaches the inventory view
        // from two events before handing it to the home inventory button.
        _inventoryView.onSetupComplete.RemoveListener(HandleInventorySetupComplete);
        EventManager.Instance.DetachListener(_inventoryView, "ChangeMinimizeEvent");
        EventManager.Instance.DetachListener(_inventoryView, "ChangeInventoryEvent");
        _homeInventoryButton.Init(_inventoryView);
        _homeInventoryButton.Button.onClick.AddListener(OnInventoryButtonPressed);
    }

    private void OnInventoryButtonPressed()
    {
        // The inventory toggles only when both online checks pass; otherwise an offline prompt
        // with a retry appears.
        if (OffLineController.previousIsOnlineStatus && OffLineController.isOnline)
        {
            _homeInventoryButton.ToggleOpenClose();
        }
        else
        {
            EventManager.Instance.TriggerEvent(new OffLineEvent("offline_treehouse_change_house", OnReturnOnlineRetry, OnReturnOnlineRetry));
        }
    }
    #endregion
}

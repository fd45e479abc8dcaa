/*
 * Sets up the moshling collection scene either for the player's own zoo or for a friend's zoo
 * being visited, chosen by the scene parameters. SetupArea reads up to three parameters: a super
 * moshling ID as a string, the previous scene name, and a visiting result. In the player's own zoo
 * it takes its models from the game model and registers two event listeners; in a friend's zoo it
 * builds them from the cloud result. It then queues three setup tasks before calling the base
 * setup. StartArea plays at most one intro animation, and DisposeArea detaches the listeners.
 */
using UnityEngine;

public class MoshlingCollectionPlayAreaController : AbstractPlayAreaInterface
{
    [SerializeField] private MoshlingCollectionView _view;
    [SerializeField] private AudioClip _musicZoo;

    private AwardSuperMoshlingEggEventListener _superMoshlingListener;
    private LoadBumbletronEventListener _loadBumbletronListener;
    private MoshlingLibrary _moshlingLibrary;
    private MoshlingModel _adoptedMoshling;
    private EggInventory _eggInventory;
    private MonstarModel _monstarModel;

    /// <summary>
    /// -1 means no moshling was newly unlocked; StartArea checks for this value.
    /// </summary>
    private int _newMoshlingID = -1;
    /// <summary>
    /// Stays -1 unless the first scene parameter carries an ID; any other value makes StartArea
    /// play the return animation for that ID.
    /// </summary>
    private int _superMoshlingIDFromBumbetron = -1;

    public override void SetupArea()
    {
        bool isInVisitingState = false;

        if (_sceneParams != null)
        {
            if(_sceneParams[0] != null)
            {
                // The parameter must be a decimal integer string, because int.Parse throws on
                // anything else.
                _superMoshlingIDFromBumbetron = int.Parse(_sceneParams[0] as string);
            }

            if(_sceneParams.Length >= 2 && _sceneParams[1] != null)
            {
                _view.SetPreviousScene(_sceneParams[1] as string);
            }
            else
            {
                // Falls back to "Map" when no previous scene name is given.
                _view.SetPreviousScene("Map");
            }

            if (_sceneParams.Length >= 3 && _sceneParams[2] != null)
            {
                VisitingDataCloudResult cloudResult = _sceneParams[2] as VisitingDataCloudResult;
                if (cloudResult != null)
                {
                    isInVisitingState = true;
                    // Runs after the previous scene was set above, so the visiting setup's own
                    // SetPreviousScene call replaces it.
                    SetupForVisitingFriendZoo(cloudResult);
                }
            }
        }
        else
        {
            _view.SetPreviousScene("Map");
        }

        // Only the player's own zoo uses the shared game models and listens for super moshling egg
        // awards and Bumbletron loads.
        if (!isInVisitingState)
        {
            _moshlingLibrary = _gameModel.MoshlingLibrary;
            _monstarModel = _gameModel.MonstarModel;
            _adoptedMoshling = _gameModel.MoshlingLibrary.GetAdoptedMoshling();
            _eggInventory = _gameModel.EggInventory;

            _superMoshlingListener = new AwardSuperMoshlingEggEventListener(_gameModel);
            Singleton<EventManager>.Instance.AddListener(_superMoshlingListener, typeof(AwardSuperMoshlingEggEvent).FullName);
            _loadBumbletronListener = new LoadBumbletronEventListener(_gameModel.LockedContentManager, _gameModel.CurrencyModelSpoons);
            Singleton<EventManager>.Instance.AddListener(_loadBumbletronListener, typeof(LoadBumbletronEvent).FullName);
        }

        // The ID is read before MarkNewlyUnlockedMoshlingAsSeen runs, so StartArea can still play
        // the unlock animation for it.
        _newMoshlingID = _moshlingLibrary.newlyUnlockedMoshling;
        _moshlingLibrary.MarkNewlyUnlockedMoshlingAsSeen();

        _view.SetGameModel(_gameModel);

        // The tasks are queued in this order before base.SetupArea is called: redemptions for the
        // adopted moshling's code, the moshling "sets" bundle, then the view setup with
        // OnReturnOnlineRetry as its retry callback.
        AddSetupTask(new RequestMoshlingRedemptionsTask(_adoptedMoshling.moshlingInfo.code, _moshlingLibrary));
        AddSetupTask(new BundleDownloadTask(_gameModel, new AssetBundleRequester(AssetBundleType.MOSHLING, "sets")));
        AddSetupTask(new SetupMoshlingCollectionViewTask(_moshlingLibrary, _gameModel.LockedContentManager, _view, _newMoshlingID, _adoptedMoshling, _eggInventory, _monstarModel, OnReturnOnlineRetry));

        base.SetupArea();
    }

    /// <summary>
    /// Builds a separate VisitingMoshlingLibrary, egg inventory and monstar model from the friend's
    /// cloud data. The adopted moshling is resolved before InitFavouriteMoshling, because that call
    /// takes it as an argument.
    /// </summary>
    private void SetupForVisitingFriendZoo(VisitingDataCloudResult visitingDataCloudResult)
    {
        Debug.Log("[MoshlingCollectionPlayAreaController] Visiting Friend Zoo");
        _moshlingLibrary = new VisitingMoshlingLibrary(visitingDataCloudResult.CustomMoshlings, visitingDataCloudResult.FavoriteMoshling);
        _moshlingLibrary.Init(visitingDataCloudResult.MoshlingData);

        _adoptedMoshling = VisitingDataCloudResult.GetVisitingAdoptedMoshling(_moshlingLibrary, visitingDataCloudResult.CustomMoshlingCode);
        _moshlingLibrary.InitFavouriteMoshling(_adoptedMoshling);

        _eggInventory = new EggInventory(_moshlingLibrary, "", visitingDataCloudResult.SuperMoshlingEggs);
        _monstarModel = visitingDataCloudResult.MonstarModel;

        _view.SetPreviousScene("MoshlingCollection");
    }

    /// <summary>
    /// Pushes the current online status to the view and starts the zoo music.
    /// </summary>
    public override void HandleLoadComplete()
    {
        bool isOnline = OffLineController.isOnline;
        SetOffLineStatus(isOnline);
        Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.MUSIC, _musicZoo, .3f));
    }

    /// <summary>
    /// Called by the view setup task on a retry. It re-reads the online status and closes the info
    /// popup.
    /// </summary>
    private void OnReturnOnlineRetry()
    {
        Debug.LogWarning("[MoshlingCollectionPlayAreaController] OnOnlineRetry");
        bool isOnline = OffLineController.isOnline;
        SetOffLineStatus(isOnline);
        _view.moshlingCollectionInfoPopup.OnClosePressed();
    }

    private void SetOffLineStatus(bool isOnline)
    {
        Debug.LogWarning("[MoshlingCollectionPlayAreaController] SetOffLineStatus");
        _view.SetOffLineStatus(isOnline);
    }

    /// <summary>
    /// The Bumbletron return takes precedence over a new unlock. When both IDs are -1, no animation
    /// plays.
    /// </summary>
    public override void StartArea()
    {
        if (_superMoshlingIDFromBumbetron != -1)
        {
            _view.PlayReturnedFromBumbletronAnimation(_superMoshlingIDFromBumbetron);
        }
        else if (_newMoshlingID != -1)
        {
            MoshlingInfo info = _moshlingLibrary.GetMoshlingInfo(_newMoshlingID);
            _view.PlayUnlockAnimation(info);
        }
    }

    public override void DisposeArea()
    {
        Singleton<EventManager>.Instance.DetachListener(_superMoshlingListener, typeof(AwardSuperMoshlingEggEvent).FullName);
        Singleton<EventManager>.Instance.DetachListener(_loadBumbletronListener, typeof(LoadBumbletronEvent).FullName);
    }
}

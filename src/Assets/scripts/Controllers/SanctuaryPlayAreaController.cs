using UnityEngine;

/// <summary>
/// The sanctuary: the favourite moshling beside the pedestal where the daily egg waits until it can hatch
/// (SanctuaryPlayArea). The moshling in the egg is picked when the area loads (the season's, else the moshling
/// generator's) and its bundle loaded with the area; once the egg has hatched it is revealed, then kept in the zoo,
/// swapped for an item or kept to be given to a friend.
/// </summary>
public class SanctuaryPlayAreaController : AbstractPlayAreaInterface
{
    [SerializeField]
    private SanctuaryPlayArea _playArea;
    [SerializeField]
    private MoshlingHatchAnimation _moshlingHatchAnimation;

    private MoshlingInfo _moshlingInEgg;
    private MoshlingInfo _redeemedMoshling;

    public override void SetupArea()
    {
        MoshlingLibrary moshlingLibrary = _gameModel.MoshlingLibrary;
        AddSetupTask(new BundleDownloadTask(_gameModel,
            new AssetBundleRequester(AssetBundleType.MOSHLING, moshlingLibrary.favouriteMoshling.moshlingInfo.filename)));

        if (_gameModel.EggInventory.HasDailyEgg)
        {
            int moshlingID = SeasonalEventManager.Instance.GetMoshlingToHatch();
            if (moshlingID == -1)
            {
                moshlingID = moshlingLibrary.MoshlingGenerator.GetMoshlingToHatch();
            }
            _moshlingInEgg = moshlingLibrary.GetMoshlingInfo(moshlingID);
            AddSetupTask(new BundleDownloadTask(_gameModel, new AssetBundleRequester(AssetBundleType.MOSHLING, _moshlingInEgg.filename)));
        }

        if (_sceneParams != null && _sceneParams.Length > 0)
        {
            _redeemedMoshling = _sceneParams[0] as MoshlingInfo;
        }

        base.SetupArea();
    }

    public override void HandleLoadComplete()
    {
        _playArea.Setup(_gameModel, _gameModel.LockedContentManager, _moshlingInEgg, _redeemedMoshling);
    }

    public override void StartArea()
    {
        _playArea.StartArea();
    }

    public override void DisposeArea()
    {
        _playArea.Dispose();
    }

    public void OnEggHatched()
    {
        _playArea.EggHatched();

        MoshlingModel hatchedMoshling = _gameModel.MoshlingLibrary.GetMoshlingModel(_moshlingInEgg.moshlingID);
        _moshlingHatchAnimation.gameObject.SetActive(true);
        _moshlingHatchAnimation.Setup(_gameModel, _gameModel.ItemLibrary, hatchedMoshling, 0.035f,
            OnMoshlingKeptInZoo, OnMoshlingSwappedForItem, OnMoshlingKeptInZoo);
        _moshlingHatchAnimation.PreloadMoshling(_moshlingInEgg);
        _moshlingHatchAnimation.StartReveal();
    }

    private void OnMoshlingKeptInZoo()
    {
        _gameModel.MoshlingLibrary.UnlockNewMoshling(_moshlingInEgg.moshlingID, _gameModel, true);
        FinishHatch();
    }

    private void OnMoshlingSwappedForItem(ItemModel item)
    {
        _gameModel.InventoryModel.AddItem(item);
        _gameModel.MoshlingLibrary.MoshlingGenerator.RemoveMoshlingFromHatchBuckets(_moshlingInEgg.moshlingID);
        FinishHatch();
    }

    private void FinishHatch()
    {
        _moshlingHatchAnimation.gameObject.SetActive(false);
        _moshlingInEgg = null;
        _playArea.SetupSanctuaryAfterHatch();
    }
}

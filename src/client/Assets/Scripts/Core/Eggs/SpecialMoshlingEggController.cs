using UnityEngine;

/// <summary>
/// The hatch of a moshling redeemed with a code or found in a hidden egg (MoshlingRedeemedEvent): once the moshling's
/// bundle is loaded, the egg it was found in (if any) goes and the special hatch animation reveals it. Kept in the zoo
/// (or kept to be given to a friend) it joins the collection; swapped, the prize item goes into the inventory. Then
/// the controller removes itself, and another hidden egg can be tapped.
/// </summary>
public class SpecialMoshlingEggController : MonoBehaviour
{
    [SerializeField] private SpecialHatchAnimation _hatchAnimation;

    private GameModel _gameModel;
    private MoshlingModel _moshlingModel;
    private GameObject _eggInstance;

    public void Setup(GameModel gameModel, MoshlingModel moshlingModel, GameObject eggInstance)
    {
        _gameModel = gameModel;
        _moshlingModel = moshlingModel;
        _eggInstance = eggInstance;

        _gameModel.AssetBundleManager.LoadIndividualBundle(AssetBundleType.MOSHLING, moshlingModel.moshlingInfo.filename, StartHatch);
    }

    private void StartHatch()
    {
        if (_eggInstance != null)
        {
            Destroy(_eggInstance);
        }

        _hatchAnimation.Setup(_gameModel, _gameModel.ItemLibrary, _moshlingModel, 0.035f, OnMoshlingKept, OnMoshlingSwappedForItem, OnMoshlingKept);
        _hatchAnimation.gameObject.SetActive(true);
        _hatchAnimation.PreloadMoshling(_moshlingModel.moshlingInfo);
        _hatchAnimation.StartReveal();
    }

    private void OnMoshlingKept()
    {
        _gameModel.MoshlingLibrary.UnlockNewMoshling(_moshlingModel.moshlingInfo.moshlingID, _gameModel, true);
        _gameModel.HiddenEggsModel.UnLockEggCollection();
        Destroy(gameObject);
    }

    private void OnMoshlingSwappedForItem(ItemModel item)
    {
        _gameModel.InventoryModel.AddItem(item);
        _gameModel.MoshlingLibrary.MoshlingGenerator.RemoveMoshlingFromHatchBuckets(_moshlingModel.moshlingInfo.moshlingID);
        _gameModel.HiddenEggsModel.UnLockEggCollection();
        Destroy(gameObject);
    }
}

/*
 * Loads the asset bundle for one redeemed moshling, looked up by ID in the moshling library. When
 * the bundle is loaded it raises a MoshlingRedeemedEvent and reports true to the callback given at
 * construction.
 */
using System;
using UnityEngine;

public class RedeemedMoshlingDownloader
{
    private const int AUTO_RETRY_ATTEMPTS = 3;

    private GameModel _gameModel;
    private int _moshlingID;
    private int _retryAttempts;
    private Action<bool> _resultCallback;

    public RedeemedMoshlingDownloader(GameModel gameModel, int moshlingID, Action<bool> resultCallback)
    {
        _gameModel = gameModel;
        _moshlingID = moshlingID;
        _resultCallback = resultCallback;
    }

    public void Download()
    {
        Debug.Log("[RedeemedMoshlingDownloader] Download");

        // The bundle file name comes from the moshling library, so the ID must exist there before
        // Download is called.
        _gameModel.AssetBundleManager.LoadIndividualBundle(AssetBundleType.MOSHLING, _gameModel.MoshlingLibrary.GetMoshlingInfo(_moshlingID).filename, OnAssetsDownloaded);
    }

    private void OnAssetsDownloaded()
    {
        Debug.Log("[RedeemedMoshlingDownloader] OnAssetsDownloaded");
        Singleton<EventManager>.Instance.TriggerEvent(new MoshlingRedeemedEvent(_moshlingID, null));
        _resultCallback.Invoke(true);
    }

}

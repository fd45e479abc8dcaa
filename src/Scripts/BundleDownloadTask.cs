/*
 * Task that makes sure one asset bundle is available, then signals completion. If
 * AssetBundleLibrary already holds the bundle, RunTask completes synchronously before returning;
 * otherwise it asks the game model's bundle manager to load it and completes from that callback.
 * Members are virtual or protected so subclasses can change the flow.
 */
using UnityEngine;

public class BundleDownloadTask : ITask
{
    #region Variables

    protected System.Action _onComplete;
    protected GameModel _gameModel;
    protected AssetBundleRequester _bundleRequest;
    protected bool _complete;

    #endregion

    #region ITask Implementation

    public BundleDownloadTask(GameModel gameModel, AssetBundleRequester bundleRequest)
    {
        _gameModel = gameModel;
        _bundleRequest = bundleRequest;
    }

    public virtual void RunTask(System.Action onComplete)
    {
        this._onComplete = onComplete;
        if(Singleton<AssetBundleLibrary>.Instance.HasBundle(_bundleRequest.bundleType, _bundleRequest.bundleName))
        {
            DownloadedSuccess();
        }
        else
        {
            _gameModel.AssetBundleManager.LoadIndividualBundle(_bundleRequest.bundleType, _bundleRequest.bundleName, DownloadedSuccess);
        }
    }

    protected virtual void DownloadedSuccess()
    {
        this._complete = true;
        // The onComplete passed to RunTask must be non-null.
        this._onComplete();
    }

    public virtual float GetTaskProgress()
    {
        if (!_complete)
        {
            // Reports the manager's shared download progress, not this bundle's alone.
            return _gameModel.AssetBundleManager.assetDownloadProgress;
        }
        else
        {
            return 1;
        }
    }

    #endregion
}

/*
 * Task that loads a list of asset bundles of one type through the game model's bundle manager and
 * calls back when the manager reports the group done. Unlike BundleDownloadTask it does not check
 * for bundles already present, and its progress reads the manager's shared value until completion,
 * then 1.
 */
using System.Collections.Generic;
using UnityEngine;

public class GroupBundleDownloadTask : ITask
{
    #region Variables

    private System.Action _onComplete;
    private GameModel _gameModel;
    private AssetBundleType _bundleType;
    private List<string> _bundleNames;
    private bool _complete;

    #endregion

    #region ITask Implementation

    public GroupBundleDownloadTask(GameModel gameModel, AssetBundleType bundleType, List<string> bundleNames)
    {
        _gameModel = gameModel;
        _bundleType = bundleType;
        _bundleNames = bundleNames;
    }

    public void RunTask(System.Action onComplete)
    {
        this._onComplete = onComplete;
        _gameModel.AssetBundleManager.LoadBundleGroup(_bundleType, _bundleNames, DownloadedSuccess);
    }

    private void DownloadedSuccess()
    {
        this._complete = true;
        // The onComplete passed to RunTask must be non-null.
        this._onComplete();
    }

    public float GetTaskProgress()
    {
        if (!_complete)
        {
            return _gameModel.AssetBundleManager.assetDownloadProgress;
        }
        else
        {
            return 1;
        }
    }

    #endregion
}

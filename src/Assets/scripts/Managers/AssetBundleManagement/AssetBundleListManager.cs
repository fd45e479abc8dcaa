using System;
using System.Collections.Generic;
using System.IO;
using SimpleJSON;
using UnityEngine;

/// <summary>
/// The list of the bundles that can be downloaded and their current versions, as the asset bundle server
/// publishes it for this app version (_AssetBundleList): { "bundles": [ { "name": "...", "hash": "..." } ] }.
/// The list is downloaded at each start and kept in the persistent data, where the last one is read again
/// when the server can't be reached.
/// </summary>
public class AssetBundleListManager
{
    private const string ASSET_BUNDLE_LIST_NAME = "_AssetBundleList";

    private Dictionary<string, Hash128> _bundleHashes = new Dictionary<string, Hash128>();
    private Action _onInitialisationComplete;
    private AssetBundleListDownloader _downloader;

    private static string AssetBundleListPath
    {
        get { return Path.Combine(Application.persistentDataPath, ASSET_BUNDLE_LIST_NAME); }
    }

    public void Init(Action onInitialisationComplete)
    {
        Debug.Log("[AssetBundleListManager] Init");
        _onInitialisationComplete = onInitialisationComplete;

        GameObject downloaderGameObject = new GameObject("AssetBundleListDownloader");
        GameObject.DontDestroyOnLoad(downloaderGameObject);
        _downloader = downloaderGameObject.AddComponent<AssetBundleListDownloader>();
        _downloader.Download(OnListDownloaded, OnListDownloadError);
    }

    private void OnListDownloaded()
    {
        RemoveDownloader();
        ReadAssetBundleList();
        _onInitialisationComplete();
    }

    private void OnListDownloadError(string error)
    {
        RemoveDownloader();
        if (File.Exists(AssetBundleListPath))
        {
            Debug.LogWarning("[AssetBundleListManager] Using the last downloaded bundle list");
            ReadAssetBundleList();
            _onInitialisationComplete();
        }
        else
        {
            Singleton<EventManager>.Instance.TriggerEvent(new OffLineEvent(error, () =>
            {
                Init(_onInitialisationComplete);
            }));
        }
    }

    private void RemoveDownloader()
    {
        if (_downloader != null)
        {
            GameObject.Destroy(_downloader.gameObject);
            _downloader = null;
        }
    }

    private void ReadAssetBundleList()
    {
        _bundleHashes = new Dictionary<string, Hash128>();
        JSONArray bundles = JSON.Parse(File.ReadAllText(AssetBundleListPath))["bundles"].AsArray;
        for (int i = 0; i < bundles.Count; i++)
        {
            _bundleHashes[bundles[i]["name"].Value.ToLower()] = Hash128.Parse(bundles[i]["hash"].Value);
        }
        Debug.Log("[AssetBundleListManager] Bundles listed : " + _bundleHashes.Count);
    }

    /// <summary>
    /// The current version of the bundle; throws KeyNotFoundException for a bundle the list doesn't hold.
    /// </summary>
    public Hash128 GetAssetBundleHash(string bundleName)
    {
        return _bundleHashes[bundleName];
    }
}

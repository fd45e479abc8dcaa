/*
 * Loads a group of asset bundles strictly one after another through a single AssetBundleLoader
 * component, and stores each result in the AssetBundleLibrary singleton. LoadBundleGroup resets
 * the count, queues lowercase requests, works out each bundle's share of overall progress and
 * starts LoadNextBundle. The loader's onBundleLoaded event, subscribed at construction, lands in
 * OnAssetBundleLoaded, which counts the bundle and pulls the next one. Bundles already in the
 * library are skipped, bundles in streaming assets are loaded locally, and the rest are downloaded
 * with a hash from the bundle list manager. When the queue drains, the stored callback fires.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AssetBundleManager : Singleton<AssetBundleManager>
{
    /// <summary>
    /// Adds completed bundles to the current bundle's partial progress, each weighted by its share.
    /// With 4 bundles (share 0.25), 2 done and the third at 0.5, this is 0.5 + 0.125 = 0.625.
    /// </summary>
    public float assetDownloadProgress =>
        Mathf.Clamp(_loadedBundleCount * _progressPerBundle +
                     _assetBundleLoader.downloadProgress * _progressPerBundle, 0f, 1f);

    public const string MANIFEST_BUNDLE_NAME = "Bundles";

    private int _totalBundlesToLoad;
    private int _loadedBundleCount;
    private float _progressPerBundle;
    private AssetBundleLoader _assetBundleLoader;
    private GameObject _assetLoaderGameObject;
    private Action _onAllAssetsLoaded;
    /// <summary>
    /// Holds pending requests; duplicates are kept out through AssetBundleRequester.Equals, which
    /// compares type and name.
    /// </summary>
    private Queue<AssetBundleRequester> _bundlesToLoad = new Queue<AssetBundleRequester>();
    private AssetBundleListManager _assetBundleListManager = new AssetBundleListManager();

    public AssetBundleManager()
    {
        CreateBundleLoader();
    }

    /// <summary>
    /// The null check prevents a second loader, the loader's object survives scene loads, and the
    /// handler is attached before Init is called.
    /// </summary>
    private void CreateBundleLoader()
    {
        if (_assetBundleLoader == null)
        {
            Debug.Log("[AssetBundleManager] CreateBundleLoader ");
            _assetLoaderGameObject = new GameObject("AssetBundleLoader");
            GameObject.DontDestroyOnLoad(_assetLoaderGameObject);
            _assetBundleLoader = _assetLoaderGameObject.AddComponent<AssetBundleLoader>();
            _assetBundleLoader.onBundleLoaded += OnAssetBundleLoaded;
            _assetBundleLoader.Init();
        }
    }

    public void Initialise(Action onInitialisationComplete)
    {
        Debug.Log("[AssetBundleManager] Initialise ");
        _assetBundleListManager.Init(onInitialisationComplete);
    }

    public void DownloadIntroVideo(Action onLoadSuccess)
    {
        Debug.Log("[AssetBundleManager] DownloadIntroVideo");
        _assetBundleLoader.GetIntroVideo(onLoadSuccess);
    }

    /// <summary>
    /// Continuing the chain from here keeps only one bundle in flight at a time.
    /// </summary>
    private void OnAssetBundleLoaded(AssetBundleRequester bundleRequest, AssetBundle assetBundle)
    {
        Debug.LogWarning("[AssetBundleManager] OnAssetBundleLoaded " + bundleRequest.bundleName);
        Singleton<AssetBundleLibrary>.Instance.StoreBundle(bundleRequest.bundleType, bundleRequest.bundleName,
            assetBundle);
        _loadedBundleCount++;
        LoadNextBundle();
    }

    public void LoadIndividualBundle(AssetBundleType bundleType, string bundleName, Action onLoadSuccess)
    {
        LoadBundleGroup(bundleType, new List<string>() {bundleName}, onLoadSuccess);
    }

    /// <summary>
    /// Replaces any earlier completion callback and resets the count, but does not clear the queue.
    /// Requests left from an earlier group are therefore loaded as part of this one and counted in
    /// its progress share.
    /// </summary>
    public void LoadBundleGroup(AssetBundleType bundleType, List<string> bundleNames, Action onLoadSuccess)
    {
        _loadedBundleCount = 0;
        _onAllAssetsLoaded = onLoadSuccess;

        for (int i = 0; i < bundleNames.Count; i++)
        {
            AddBundleToDownload(bundleType, bundleNames[i]);
        }

        GenerateDownloadStats();
        LoadNextBundle();
    }

    public void ClearBundleToDownload()
    {
        _loadedBundleCount = 0;
        _progressPerBundle = 0f;
        _bundlesToLoad.Clear();
    }

    private void AddBundleToDownload(AssetBundleType bundleType, string bundleName)
    {
        // Names are lowercased so that requests differing only in case count as duplicates.
        AssetBundleRequester newBundleRequest = new AssetBundleRequester(bundleType, bundleName.ToLower());
        if (!_bundlesToLoad.Contains(newBundleRequest))
        {
            _bundlesToLoad.Enqueue(newBundleRequest);
        }
    }

    private void GenerateDownloadStats()
    {
        _totalBundlesToLoad = _bundlesToLoad.Count;
        // Example: 5 queued bundles give each a share of 0.2.
        _progressPerBundle = 1f / _totalBundlesToLoad;
    }

    private void LoadNextBundle()
    {
        // The loader is reset before every step, including steps that skip an already stored
        // bundle.
        _assetBundleLoader.Reset();
        if (_bundlesToLoad.Count > 0)
        {
            AssetBundleRequester nextBundle = _bundlesToLoad.Dequeue();
            // An already stored bundle is counted as loaded, and the next one is tried at once,
            // recursively.
            if (Singleton<AssetBundleLibrary>.Instance.HasBundle(nextBundle.bundleType, nextBundle.bundleName))
            {
                _loadedBundleCount++;
                LoadNextBundle();
            }
            else if (Singleton<AssetBundleLibrary>.Instance.IsBundleInStreamingAssets(nextBundle.bundleType,
                nextBundle.bundleName))
            {
                _assetBundleLoader.LoadBundleFromStreamingAssets(nextBundle);
            }
            else
            {
                // If the hash lookup or the download start throws, the error is logged and the
                // chain moves on. That bundle is never counted, so it adds nothing to this group's
                // progress.
                try
                {
                    _assetBundleLoader.DownloadBundle(nextBundle, GetBundleHash(nextBundle.bundleName));
                }
                catch (Exception e)
                {
                    Debug.LogErrorFormat("Could not find a reference to {0} in the bundles manifest! Error: {1}",
                        nextBundle.bundleName, e.Message);
                    LoadNextBundle();
                }
            }
        }
        else
        {
            // Runs synchronously, either when the last bundle is skipped or when the final load
            // reports back.
            _onAllAssetsLoaded.Invoke();
        }
    }

    public Hash128 GetBundleHash(AssetBundleRequester bundleRequest)
    {
        return GetBundleHash(bundleRequest.bundleName);
    }

    public Hash128 GetBundleHash(string bundleName)
    {
        return _assetBundleListManager.GetAssetBundleHash(bundleName);
    }

    /// <summary>
    /// Starts the loader's current request again with a fresh hash lookup; the queue and count are
    /// left as they are.
    /// </summary>
    public void RetryDownload()
    {
        _assetBundleLoader.DownloadBundle(_assetBundleLoader.CurrentBundleRequest,
            GetBundleHash(_assetBundleLoader.CurrentBundleRequest.bundleName));
    }

    /// <summary>
    /// Resources.UnloadUnusedAssets runs first. Then each type is unloaded except that type's
    /// permanent list; house bundles have no protected list, so all of them go.
    /// </summary>
    public void UnloadAllUnusedBundles()
    {
        Debug.LogWarning("[AssetBundleManager] UnloadAllUnusedBundles");
        Resources.UnloadUnusedAssets();
        UnloadAllBundlesOfType(AssetBundleType.SCENES, Singleton<AssetBundleLibrary>.Instance.scenesPermanentBundles);
        UnloadAllBundlesOfType(AssetBundleType.HOUSES);
        UnloadAllBundlesOfType(AssetBundleType.MOSHLING, Singleton<AssetBundleLibrary>.Instance.moshlingPermanentBundles);
        UnloadAllBundlesOfType(AssetBundleType.ITEMS, Singleton<AssetBundleLibrary>.Instance.itemsPermanentBundles);
    }

    /// <summary>
    /// Names are collected and removed from the library after the loop, since removing from the
    /// dictionary while enumerating it would throw. Unload(false) frees the bundle but leaves
    /// objects already loaded from it alive. Null entries are neither unloaded nor removed.
    /// </summary>
    public void UnloadAllBundlesOfType(AssetBundleType assetBundleType,
        List<string> protectedBundles = null)
    {
        Dictionary<string, AssetBundle> bundles =
            Singleton<AssetBundleLibrary>.Instance.GetBundles(assetBundleType);

        if (bundles != null)
        {
            List<string> bundlesToUnload = new List<string>();
            foreach (KeyValuePair<string, AssetBundle> bundle in bundles)
            {
                string bundleName = bundle.Key;

                if (!IsBundleProtectedFromUnload(bundleName, protectedBundles))
                {
                    AssetBundle assetBundle = bundle.Value;

                    if (assetBundle != null)
                    {
                        assetBundle.Unload(false);
                        bundlesToUnload.Add(bundleName);
                    }
                }
            }

            for (int i = 0; i < bundlesToUnload.Count; i++)
            {
                Singleton<AssetBundleLibrary>.Instance.RemoveBundle(assetBundleType, bundlesToUnload[i]);
            }
        }
    }

    /// <summary>
    /// A null list protects nothing; matching is exact and case-sensitive.
    /// </summary>
    private bool IsBundleProtectedFromUnload(string bundleName, List<string> protectedBundles)
    {
        bool bundleIsProtected = false;
        if (protectedBundles != null && protectedBundles.Contains(bundleName))
        {
            bundleIsProtected = true;
        }

        return bundleIsProtected;
    }
}

/*
 * Loads a moshling GameObject asynchronously from an asset bundle, passes it to a callback, then
 * destroys the GameObject this component sits on. If the library already holds the bundle, the
 * load coroutine starts at once. Otherwise an AssetBundleLoader is added, the bundle is downloaded
 * and stored, and the same coroutine runs. The single request field carries the animation name and
 * callback across the download.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MoshlingAsynchLoader : MonoBehaviour {

    /// <summary>
    /// Holds the one pending request, so each instance serves a single load at a time.
    /// </summary>
    MoshlingAsynchRequest _moshlingAsynchRequest;
	public void LoadMoshling (AssetBundleType bundleType, string filename, string animationFile, Action<GameObject> onObjectLoaded) {
        _moshlingAsynchRequest = new MoshlingAsynchRequest(animationFile, onObjectLoaded);
        bool isInMemory = Singleton<AssetBundleLibrary>.Instance.IsBundleAlreadyLoaded(bundleType, filename);
        if (isInMemory)
        {
            StartCoroutine(LoadGameObjectAsynch(filename, animationFile, onObjectLoaded));
        }
        else
        {
            _moshlingAsynchRequest.bundleLoader = gameObject.AddComponent<AssetBundleLoader>();
            _moshlingAsynchRequest.bundleLoader.Init();
            // The handler must be attached before the download starts so the finished bundle
            // reaches OnAssetBundleLoaded.
            _moshlingAsynchRequest.bundleLoader.onBundleLoaded += OnAssetBundleLoaded;
            var bundleRequest = new AssetBundleRequester(AssetBundleType.MOSHLING, filename);
            _moshlingAsynchRequest.bundleLoader.DownloadBundle(bundleRequest, Singleton<AssetBundleManager>.Instance.GetBundleHash(bundleRequest));
        }
    }
    
    void OnAssetBundleLoaded(AssetBundleRequester bundleRequest, AssetBundle assetBundle)
    {
        // The bundle is stored first because the coroutine reads it back from the library.
        Singleton<AssetBundleLibrary>.Instance.StoreBundle(bundleRequest.bundleType, bundleRequest.bundleName, assetBundle);
        StartCoroutine(LoadGameObjectAsynch(bundleRequest.bundleName, _moshlingAsynchRequest.animationName, _moshlingAsynchRequest.onLoadComplete));
    }
    public float GetProgress(string filename)
    {
        return _moshlingAsynchRequest.loadProgress; 
    }

    public void Cancel()
    {
        StopAllCoroutines();
        _moshlingAsynchRequest = null;
        Destroy(this.gameObject);
    }

    IEnumerator LoadGameObjectAsynch(string fileName, string animationName, Action<GameObject> onObjectLoaded)
    {

        AssetBundleRequest bundleRequest;
        try
        {
            bundleRequest = Singleton<AssetBundleLibrary>.Instance.LoadGameObjectAsync(AssetBundleType.MOSHLING, fileName, animationName);
        }
        catch (KeyNotFoundException e)
        {
            Debug.LogError(e.Message);
            throw new UnityException(string.Format("Error loading asset bundle! The file {0} is missing from Bundle {1} of Type {2}", animationName, fileName, AssetBundleType.MOSHLING));
        }
        // The coroutine polls once per frame until the asset request reports done.
        while (!bundleRequest.isDone)
        {
            yield return 0;
        }

        yield return new WaitForSeconds(0.1f);
        onObjectLoaded((bundleRequest.asset as GameObject));
        // Cancel destroys this GameObject after delivery, so the loader is single-use.
        Cancel();
    }
}

/*
 * Fetches one asset bundle at a time, either over HTTP or from StreamingAssets, and hands the
 * result to the onBundleLoaded callback together with the request that asked for it. It also
 * downloads the intro video into persistent data once and reuses that file afterwards. On failure
 * it raises an offline event whose retry action restarts the same load using the fields stored for
 * the current request. downloadProgress reads whichever web request is active at the moment.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

public class AssetBundleLoader : MonoBehaviour {

    /// <summary>
    /// onBundleLoaded is invoked without a null check, so it must be assigned before any load
    /// finishes.
    /// </summary>
    public delegate void AssetBundleSuccessResponse(AssetBundleRequester bundleRequest, AssetBundle assetBundle);
    public AssetBundleSuccessResponse onBundleLoaded;

    public AssetBundleRequester CurrentBundleRequest { get; private set; }

    private UnityWebRequest _webRequest;
    /// <summary>
    /// Reports 0 when no request is active, including after Reset has cleared the reference.
    /// </summary>
    public float downloadProgress
    {
        get
        {
            if (_webRequest != null)
            {
                return _webRequest.downloadProgress;
            }
            return 0f;
        }
    }

    private string _platform;
    private Action _onVideoLoadSuccess;
    private Hash128 _currentHash128;

    public void Init()
    {
        // Any platform other than Android is treated as "ios" in bundle URLs. Init must run before
        // DownloadBundle, or the platform segment is formatted from null.
        _platform = (Application.platform == RuntimePlatform.Android) ? "android" : "ios";
        Debug.Log("[AssetBundleRequest] Init _platform : " + _platform);
    }

    public void Reset()
    {
        _webRequest = null;
    }

    public void DownloadBundle(AssetBundleRequester bundleRequest, Hash128 bundleHash)
    {
        CurrentBundleRequest = bundleRequest;
        _currentHash128 = bundleHash;
        // The URL is built from the app version, the platform string and the bundle name, so the
        // same bundle name resolves to a different URL after an app version change.
        var uri = string.Format(UrlValues.MOSHLINGS_ASSET_BUNDLE_URL, Application.version, _platform, bundleRequest.bundleName);
        // Passing the hash lets Unity's bundle cache reuse a matching downloaded version. A CRC of
        // 0 skips the CRC check.
        StartCoroutine(DownloadBundleRoutine(UnityWebRequestAssetBundle.GetAssetBundle(uri, bundleHash, 0)));
    }

    private IEnumerator DownloadBundleRoutine(UnityWebRequest webRequest)
    {
        _webRequest = webRequest;
        yield return webRequest.SendWebRequest();

        if (!string.IsNullOrEmpty(webRequest.error))
        {
            Debug.LogErrorFormat("[AssetBundleLoader] Error loading {0}.  Error is {1} ", webRequest.url, webRequest.error);
            // The retry reads CurrentBundleRequest and _currentHash128 when it runs, so it repeats
            // whichever request was stored most recently.
            ShowOffLinePopUp(() => { DownloadBundle(CurrentBundleRequest, _currentHash128); });
            webRequest.Dispose();
            _webRequest = null;
        }
        else
        {
            Debug.Log("[AssetBundleLoader] DownloadBundle...");
            AssetBundle assetBundle = ((DownloadHandlerAssetBundle)_webRequest.downloadHandler).assetBundle;
            onBundleLoaded(CurrentBundleRequest, assetBundle);
        }
    }

    public void LoadBundleFromStreamingAssets(AssetBundleRequester bundleRequest)
    {
        Debug.Log("[AssetBundleLoader] LoadBundleFromStreamingAssets : " + bundleRequest.bundleName);
        CurrentBundleRequest = bundleRequest;
        StartCoroutine(LoadFromFileRoutine(bundleRequest.bundleName));
    }

    private IEnumerator LoadFromFileRoutine(string bundleName)
    {
        // The file name is taken as-is from bundleName, relative to the StreamingAssets folder.
        var bundleLoadRequest = AssetBundle.LoadFromFileAsync(Path.Combine(Application.streamingAssetsPath, bundleName));

        yield return bundleLoadRequest;
        AssetBundle myLoadAssetBundle = bundleLoadRequest.assetBundle;

		if (myLoadAssetBundle == null)
		{
			Debug.LogError("[AssetBundleLoader] Failed to load AssetBundle! from file : " + bundleName);
			ShowOffLinePopUp(()=> {
				// Retrying reloads the stored current request, not the name captured by this
				// coroutine.
				LoadBundleFromStreamingAssets(CurrentBundleRequest);
			});
		}
		else
		{
			onBundleLoaded(CurrentBundleRequest, myLoadAssetBundle);
		}
    }

    public void GetIntroVideo(Action onLoadSuccess)
    {
        Debug.Log("[AssetBundleLoader]  GetIntroVideo");
        _onVideoLoadSuccess = onLoadSuccess;

        // Once the video has been saved, later calls complete at once without using the network.
        if (IsVideoInPersistentData("Intro.mp4"))
        {
            onLoadSuccess();
        }
        else
        {
            StartCoroutine(DownloadVideo("Intro.mp4", onLoadSuccess));
        }
    }

    private bool IsVideoInPersistentData(string videoName)
    {
        return File.Exists(Path.Combine(Application.persistentDataPath, videoName));
    }

    private IEnumerator DownloadVideo(string videoName, Action onLoadSuccess)
    {
        // The using block assigns the request to _webRequest, so downloadProgress follows the
        // video download too.
        using (_webRequest = UnityWebRequest.Get(UrlValues.VIDEOS + videoName))
        {
            _webRequest.disposeDownloadHandlerOnDispose = true;
            yield return _webRequest.SendWebRequest();

            if (_webRequest.isNetworkError || _webRequest.isHttpError)
            {
                Debug.LogErrorFormat("Error downloading file {0}, error is {1}", videoName, _webRequest.error);
                ShowOffLinePopUp(()=> {
                    // The retry goes back through GetIntroVideo, so it checks again whether the
                    // file already exists before downloading.
                    GetIntroVideo(_onVideoLoadSuccess);
                });
            }
            else
            {
                // FileMode.Create overwrites any partial or earlier file with the full downloaded
                // bytes.
                FileStream fileStream = new System.IO.FileStream(Path.Combine(Application.persistentDataPath, videoName), FileMode.Create);
                fileStream.Write(_webRequest.downloadHandler.data, 0, _webRequest.downloadHandler.data.Length);
                fileStream.Close();
                _webRequest.Dispose();
                onLoadSuccess();
            }
        }
    }

	private void ShowOffLinePopUp(Action onRetry)
    {
        Debug.LogWarning("[AssetBundleLoader] ShowOffLinePopUp " + SceneManager.GetActiveScene().name);
		// Builds the offline event from a key, the caller's retry action, and a second action that
		// sends the player back to the map with a LoadPlayAreaEvent.
		Singleton<EventManager>.Instance.TriggerEvent(new OffLineEvent(
            "offline_missing_assets",
			onRetry,
			()=> {
                                Singleton<EventManager>.Instance.TriggerEvent(new LoadPlayAreaEvent("force_return_map", null));
			}));
	}
}

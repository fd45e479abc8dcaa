/*
 * Downloads the asset bundle list for the running app version and platform and saves it to the
 * persistent data path as _AssetBundleList. Download starts a coroutine that reports through
 * either the completion callback or the error callback, which receives "off_line".
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

public class AssetBundleListDownloader : MonoBehaviour
{
    private Action _onComplete;
    private Action<string> _onError;
    
    public string configText { get; private set; }

    public void Download(Action onComplete, Action<string> onError)
    {
        _onComplete = onComplete;
        _onError = onError;
        
        // Android builds fetch the android list; every other platform uses the ios one.
        var platformname = (Application.platform == RuntimePlatform.Android) ? "android" : "ios";
        // The app version, platform name and file name are passed as the three format arguments of
        // the URL template.
        string url = string.Format(UrlValues.MOSHLINGS_ASSET_BUNDLE_URL, Application.version,
            platformname, "_AssetBundleList");

        StartCoroutine(RunDownloadRoutine(url));
    }
    
    private IEnumerator RunDownloadRoutine(string url)
    {
        var request = UnityWebRequest.Get(url);
        yield return request.SendWebRequest();
        // Success requires both no transport error and HTTP 200; any other code goes to the error
        // path.
        if (string.IsNullOrEmpty(request.error) && request.responseCode == 200)
        {
            OnDownloadSuccess(request);
        }
        else
        {
            OnDownloadError(request);
        }
    }

    private void OnDownloadError(UnityWebRequest request)
    {
        Debug.LogWarning("[AssetBundleListDownloader] OnDownloadError");
        if (request != null)
        {
            request.Dispose();
        }
        
        _onError("off_line");
    }

    private void OnDownloadSuccess(UnityWebRequest request)
    {
        
        Debug.LogWarning("[AssetBundleListDownloader] OnDownloadSuccess");
        
        // FileMode.Create truncates an existing file, so each successful download replaces the
        // previous list.
        var fileStream = new FileStream(Path.Combine(Application.persistentDataPath, "_AssetBundleList"), FileMode.Create);
        fileStream.Write(request.downloadHandler.data, 0, request.downloadHandler.data.Length);
        fileStream.Close();
        
        if (request != null)
        {
            request.Dispose();
        }
        
        // Called only after the file is written and closed, so the callback can read it.
        _onComplete();
        
    }
    

}

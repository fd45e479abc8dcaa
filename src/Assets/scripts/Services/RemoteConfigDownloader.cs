/*
 * Downloads a JSON configuration file with a GET request and exposes its body through configText.
 * Download stores the callbacks, and the coroutine calls exactly one of them when the request
 * finishes. configText is set before either callback runs.
 */
using System;
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

public class RemoteConfigDownloader : MonoBehaviour
{
    public string configText { get; private set; }

    private Action _onComplete;
    private Action<string> _onError;

    public void Download(string urlBase, string urlPath, Action onComplete, Action<string> onError)
    {
        _onComplete = onComplete;
        _onError = onError;
        StartCoroutine(RunDownloadRoutine(ConstructURL(urlBase, urlPath)));
    }
    /// <summary>
    /// Joins the parts with no separator and appends ".json", e.g. base "root/" and path "config"
    /// give "root/config.json".
    /// </summary>
    private string ConstructURL(string urlBase, string urlPath)
    {
        StringBuilder stringBuilder = new StringBuilder();
        stringBuilder.Append(urlBase);
        stringBuilder.Append(urlPath);
        stringBuilder.Append(".json");
        return stringBuilder.ToString();
    }

    private IEnumerator RunDownloadRoutine(string url)
    {
        UnityWebRequest request = UnityWebRequest.Get(url);

        yield return request.SendWebRequest();

        // Anything but status 200 without an error counts as failure, other 2xx codes included.
        if (string.IsNullOrEmpty(request.error) && request.responseCode == 200L)
        {
            OnDownloadSuccess(request);
        }
        else
        {
            OnDownloadError(request);
        }
    }

    private void OnDownloadSuccess(UnityWebRequest request)
    {
        configText = request.downloadHandler.text;
        
        _onComplete();
    }

    private void OnDownloadError(UnityWebRequest request)
    {
        Debug.LogFormat("Download error! message = '{0}' code = '{1}' url = '{2}'", new object[]
        {
            request.error,
            request.responseCode,
            request.url
        });
        configText = string.Empty;
        // Every failure is reported with the single key "off_line", whatever the cause; the
        // details go only to the log.
        _onError("off_line");
    }
}

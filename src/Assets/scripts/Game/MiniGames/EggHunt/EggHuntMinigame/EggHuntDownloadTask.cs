/*
 * Makes sure one background image exists as a .jpg in a local cache folder, downloading it when it
 * is missing. RunTask checks the cache and completes at once on a hit. On a miss it only stores an
 * enumerator, and nothing is fetched until GetTaskProgress is polled and advances it. The first
 * poll creates the folder and sends the request. Later polls inspect the request and either write
 * the bytes to disk or report failure, and both outcomes set _complete and invoke the stored
 * callback.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

public class EggHuntDownloadTask : BundleDownloadTask
{
  private string _bkgName;
  private string _eggHuntBkgsCachedFolderPath;
  private IEnumerator _iterator;

  public EggHuntDownloadTask(GameModel gameModel, string bkgName, string cacheFolderPath) : base(gameModel, null)
  {
    _bkgName = bkgName;
    _eggHuntBkgsCachedFolderPath = cacheFolderPath;
    _iterator = null;
  }

  public override void RunTask(Action onComplete)
  {
    Debug.Log("[EggHuntDownloadTask] RunTask : " + _bkgName);
    _onComplete = onComplete;

    if (!IsBackgroundInCache(_bkgName))
    {
      Debug.Log("[EggHuntDownloadTask] Image not in cache.");
      _iterator = DownloadMissingBackground(_bkgName);
    }
    else
    {
      Debug.Log("[EggHuntDownloadTask] Image already in cache.");
      DownloadedSuccess();
    }
  }

  private bool IsBackgroundInCache(string bkgName)
  {
     return File.Exists(_eggHuntBkgsCachedFolderPath + "/" + bkgName + ".jpg");
  }

  public override float GetTaskProgress()
  {
    if (_iterator != null)
    {
      // The first MoveNext sends the request and returns true. Later calls return false, and the
      // code reads the request operation back from Current. A request that has neither failed nor
      // finished leaves _iterator set, so the next poll checks it again.
      if (_iterator.MoveNext() == false)
      {
        UnityWebRequestAsyncOperation request = (UnityWebRequestAsyncOperation)_iterator.Current;
        if (request.webRequest.isNetworkError == true || request.webRequest.isHttpError == true)
        {
          _iterator = null;
          Debug.LogErrorFormat("[EggHuntDownloadTask] Error downloading file {0}, error is {1}", _bkgName, request.webRequest.error);
          DownloadedFailed();
        }
        else if (request.isDone == true)
        {
          _iterator = null;
          WriteFileOnDisk(request.webRequest, _bkgName);
          DownloadedSuccess();
        }
      }
    }

    // Progress is all-or-nothing: it stays 0 until either outcome sets _complete, then becomes 1.
    return _complete ? 1 : 0;
  }

  private IEnumerator DownloadMissingBackground(string filename)
  {
    if (!Directory.Exists(_eggHuntBkgsCachedFolderPath))
    {
      Directory.CreateDirectory(_eggHuntBkgsCachedFolderPath);
    }

    string url = string.Format(UrlValues.MINI_GAMES_URL, Application.version, "egghunt/") + filename + ".jpg";

    UnityWebRequest request = UnityWebRequest.Get(url);
    request.disposeDownloadHandlerOnDispose = true;

    yield return request.SendWebRequest();
  }

  private void WriteFileOnDisk(UnityWebRequest request, string name)
  {
    Debug.Log("[EggHuntDownloadTask] WriteFileOnDisk");

    // FileMode.Create overwrites any earlier file with the same name.
    FileStream fs = new FileStream(_eggHuntBkgsCachedFolderPath + "/" + name + ".jpg", FileMode.Create);
    fs.Write(request.downloadHandler.data, 0, request.downloadHandler.data.Length);
    fs.Close();

    request.Dispose();
  }

  protected void DownloadedFailed()
  {
    Debug.Log("[EggHuntDownloadTask] DownloadedFailed");
    _complete = true;
    _onComplete();
  }

  protected override void DownloadedSuccess()
  {
    Debug.Log("[EggHuntDownloadTask] DownloadedSuccess");
    _complete = true;
    _onComplete();
  }
}

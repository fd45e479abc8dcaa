/*
 * Syncs the local gallery folders with the model's painting library. FetchGallery asks the model
 * for the content, then deletes local image and icon files whose names are not in the library, and
 * queues every library name missing from either folder. Queued names are downloaded in two phases:
 * all full images first, then all icons. A shared counter tracks how many downloads have finished;
 * when a phase's count reaches the total, the next phase starts or the completion callback fires.
 * Progress runs from 0 to 0.5 during the image phase and from 0.5 to 1 during the icon phase.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

public class CloudGalleryController : MonoBehaviour
{
    /// <summary>
    /// Names from the latest library fetch; used both to decide which local files to keep and which
    /// to download.
    /// </summary>
    private List<string> _galleryImgList = new List<string>();
    /// <summary>
    /// Names to fetch; the same list is used for both the image phase and the icon phase.
    /// </summary>
    private List<string> _galleryDowloadList = new List<string>();
    private GoogenheimModel _googenheimModel;
    private Action _onGalleryDownloadCompleted;
    private float _progress = 0;
    /// <summary>
    /// Number of names per phase; each phase counts up to this same total.
    /// </summary>
    private int _totalAssetsToDownload;
    private int _nbAssetsDownloaded;

    public void FetchGallery(GoogenheimModel googenheimModel, Action onGalleryDownloadCompleted)
    {
        Debug.LogWarning("[CloudGalleryController] FetchGallery");
        _progress = 0;
        _googenheimModel = googenheimModel;
        _onGalleryDownloadCompleted = onGalleryDownloadCompleted;

        // Everything after this runs inside the model's callback, so the library is only read once
        // the fetch has finished.
        googenheimModel.FetchGalleryContent(() =>
        {
            foreach (KeyValuePair<int, PaintingData> pair in googenheimModel.paintingLibrary)
            {
                _galleryImgList.Add(pair.Value.fileName);
            }
            CleanUpOldPics();
            CheckForPreviousDownloads();
        });
    }

    // Loop on directory to delete all the pics not of the newly imported Gallery
    private void CleanUpOldPics()
    {
        // A file is kept only if its exact name, with extension, appears in the library; the image
        // folder and the icon folder are both checked against the same list.
        Debug.Log($"[CloudGalleryController] CleanUpOldPics");
        DirectoryInfo dir = new DirectoryInfo(_googenheimModel.galleryImgDirPath);
        DeleteOldImage(dir.GetFiles());
        dir = new DirectoryInfo(_googenheimModel.galleryIconDirPath);
        DeleteOldImage(dir.GetFiles());
    }

    private void DeleteOldImage(FileInfo[] fileInfos)
    {
        for (int i = 0; i < fileInfos.Length; i++)
        {
            if (!_galleryImgList.Contains(fileInfos[i].Name))
            {
                File.Delete(fileInfos[i].FullName);
            }
        }
    }

    // Loop on the list of all files from the Gallery. 
    // Check if a file with the same name exists in the device
    // If the file does NOT exists, add it to the download new list
    private void CheckForPreviousDownloads()
    {
        // A name is queued if it is missing from either folder, and a queued name is downloaded
        // into both folders.
        Debug.LogWarning("[CloudGalleryController] CheckForPreviousDownloads");
        for (int i = 0; i < _galleryImgList.Count; i++)
        {
            if (!File.Exists($"{_googenheimModel.galleryImgDirPath}{_galleryImgList[i]}") || !File.Exists($"{_googenheimModel.galleryIconDirPath}{_galleryImgList[i]}"))
            {
                _galleryDowloadList.Add(_galleryImgList[i]);
            }
        }
        DownloadNewImages();
    }

    // If the download new list contains elements, download the files
    // Else, finish the sync process
    private void DownloadNewImages()
    {
        // With nothing to download, the callback fires at once and progress jumps to 1.
        Debug.Log("[CloudGalleryController] DownloadNewImages");
        _totalAssetsToDownload = _galleryDowloadList.Count;
        if (_totalAssetsToDownload > 0)
        {
            DownloadImgAssets();
        }
        else
        {
            SyncCompleted();
        }
    }

    // Download all the new Gallery Img files
    private void DownloadImgAssets()
    {
        // Starts one coroutine per name, all at once; they finish in any order, and each one
        // reports back through UpdateDowloadProgress(false).
        Debug.Log("[CloudGalleryController] DownloadImgAssets");
        _nbAssetsDownloaded = 0;
        for (int i = 0; i < _galleryDowloadList.Count; i++)
        {
            StartCoroutine(DownloadImage(_galleryDowloadList[i], false));
        }
    }

    // Download all the new Gallery Icon files
    private void DownloadIconAssets()
    {
        // Starts the second phase and resets the shared counter so the icon phase counts from
        // zero.
        Debug.Log("[CloudGalleryController] DownloadIconAssets");
        _nbAssetsDownloaded = 0;
        for (int i = 0; i < _galleryDowloadList.Count; i++)
        {
            StartCoroutine(DownloadImage(_galleryDowloadList[i], true));
        }
    }

    /// <summary>
    /// Downloads one file from the image or icon base URL and writes it into the matching folder,
    /// replacing any existing file. Every exit path, including a rejected name or a network error,
    /// reports to UpdateDowloadProgress; otherwise the phase counter would never reach its total
    /// and the sync would never finish.
    /// </summary>
    private IEnumerator DownloadImage(string filename, bool isIcon)
    {
        string baseUrl;
        string localDir;
        if (isIcon)
        {
            baseUrl = _googenheimModel.galleryIconBaseUrl;
            localDir = _googenheimModel.galleryIconDirPath;
        }
        else
        {
            baseUrl = _googenheimModel.galleryImgBaseUrl;
            localDir = _googenheimModel.galleryImgDirPath;
        }

        if (!IsPlainFileName(filename))
        {
            Debug.LogErrorFormat("Invalid gallery file name {0}", filename);
            UpdateDowloadProgress(isIcon);
            yield break;
        }

        UnityWebRequest request = UnityWebRequest.Get($"{baseUrl}{filename}");
        // Makes Dispose also release the download handler and the bytes it holds.
        request.disposeDownloadHandlerOnDispose = true;
        yield return request.SendWebRequest();
        if (request.isNetworkError || request.isHttpError)
        {
            Debug.LogErrorFormat("Error downloading file {0}, error is {1}", filename, request.error);
            UpdateDowloadProgress(isIcon);
        }
        else
        {
            FileStream fs = new FileStream($"{localDir}/{filename}", FileMode.Create);
            fs.Write(request.downloadHandler.data, 0, request.downloadHandler.data.Length);
            fs.Close();
            request.Dispose();
            UpdateDowloadProgress(isIcon);
        }
    }

    // Gallery files are stored directly in their folder, so a name must not contain any directory part
    private static bool IsPlainFileName(string filename)
    {
        // For example, "a.jpg" passes, while "../a.jpg", "sub/a.jpg", "..", and null or empty
        // names are rejected.
        return !string.IsNullOrEmpty(filename)
            && filename.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
            && filename.IndexOf(Path.DirectorySeparatorChar) < 0
            && filename.IndexOf(Path.AltDirectorySeparatorChar) < 0
            && filename != "."
            && filename != "..";
    }

    // Update loading the progress.
    // Been two steps : ImgFile, IconFile
    private void UpdateDowloadProgress(bool isIcon)
    {
        // Each phase counts against twice the per-phase total. With 4 files, two finished images
        // give 2/8 = 0.25; the first finished icon gives 1/8 + 0.5 = 0.625; the fourth icon gives
        // 1.0.
        _nbAssetsDownloaded++;
        if (!isIcon)
        {
            _progress = _nbAssetsDownloaded / (_totalAssetsToDownload * 2f);
        }
        else
        {
            _progress = (_nbAssetsDownloaded / (_totalAssetsToDownload * 2f)) + 0.5f;
        }

        // The image phase hands over to the icon phase, and the icon phase ends the sync; each
        // phase moves on only once every download in it has reported.
        if (_nbAssetsDownloaded >= _totalAssetsToDownload)
        {
            if (!isIcon)
            {
                DownloadIconAssets();
            }
            else
            {
                SyncCompleted();
            }
        }
    }

    // Close the loading screen 
    private void SyncCompleted()
    {
        // The callback must be non-null, because it is invoked without a check.
        Debug.Log("[CloudGalleryController] SyncCompleted");
        _progress = 1;
        _onGalleryDownloadCompleted.Invoke();
    }

    // Connected to UI loading screen
    public float GetTaskProgress()
    {
        // Polled by the loading screen; the value stays between 0 and 1 for the current sync.
        return _progress;
    }

}

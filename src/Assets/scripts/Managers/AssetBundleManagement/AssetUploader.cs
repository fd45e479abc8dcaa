/*
 * Uploads asset bundle files to remote storage through an S3Interface component placed on a new
 * game object. UploadAssetBundles picks either every file under the source folder or the
 * platform's modified-bundle list, then starts every upload at once. Each completion callback
 * bumps a shared static counter and reports progress; on the last file it calls onCompleted
 * instead. All state is static and shared by every call, so a second run replaces the first one's
 * list, counter and uploader.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using System;

public class AssetUploader
{
    private static S3Interface _s3Uploader;
    private static List<string> _filesToUpload;
    private static int _filesUploaded;

    private static string _directoryPath;

    public static void UploadAssetBundles(string sourcePath, string destinationPath, Action<float> onProgress,
        Action onCompleted, string platform, bool uploadAllBundles)
    {
        if (!uploadAllBundles)
        {
            _filesToUpload = GetModifiedFileList(sourcePath, platform);
        }
        else
        {
            _filesToUpload = GetFilesInDirectory(sourcePath);
        }
        
        _filesUploaded = 0;

        // Execution does not return here, so the uploader object is still created and the loop
        // below simply has nothing to send.
        if (_filesToUpload.Count == 0)
        {
            Debug.LogWarning("No files to upload ");
            onCompleted();
        }

        CreateUploader(destinationPath);
        // Each file is read whole into memory and handed over without waiting for earlier uploads.
        // The callback relies only on the count, not on which file finished.
        foreach (string filePath in _filesToUpload)
        {
            Debug.LogWarning("About to upload " + filePath);
            _s3Uploader.UploadAsset(new UploadableAsset(filePath, File.ReadAllBytes(filePath)), _directoryPath,
                (string fileName) =>
                {
                    Debug.LogFormat("Uploaded bundle : {0}", fileName);

                    // Pre-increments, then compares. With 4 files, the first three callbacks
                    // report 0.25, 0.5 and 0.75, and the fourth takes the completion path instead
                    // of reporting 1.
                    if (++_filesUploaded == _filesToUpload.Count)
                    {
                        ClearModifiedBundleList(sourcePath, platform);
                        onCompleted();
                    }
                    else
                    {
                        onProgress((float) _filesUploaded / _filesToUpload.Count);
                    }
                });
        }
    }

    /// <summary>
    /// Creates a fresh game object on each call; the destination folder is kept statically for
    /// every upload in the run.
    /// </summary>
    private static void CreateUploader(string directoryPath)
    {
        GameObject uploader = new GameObject("Uploader");
        _s3Uploader = uploader.AddComponent<S3Interface>();

        _directoryPath = directoryPath;

        Debug.Log("Created Uploader " + _s3Uploader);
    }

    /// <summary>
    /// Walks subfolders recursively; any path containing ".DS_Store" anywhere is dropped, not just
    /// files with that exact name.
    /// </summary>
    private static List<string> GetFilesInDirectory(string directoryName)
    {
        // Get all files and filter out OSX Store data
        List<string> output = new List<string>();
        foreach (string file in Directory.GetFiles(directoryName))
        {
            if (file.IndexOf(".DS_Store") == -1)
                output.Add(file);
        }

        // Recursively call the function on all sub-directories
        foreach (string subDir in Directory.GetDirectories(directoryName))
            output.AddRange(GetFilesInDirectory(subDir));

        return output;
    }
    
    private static void ProcessNextFile(string fileName)
    {
        if (_filesToUpload.Count == 0)
        {
            OnAllAssetsUploaded();
            return;
        }
        
        var currentFile = _filesToUpload[0];
        _filesToUpload.RemoveAt(0);
        Debug.Log($"Uploading {currentFile}");
        _s3Uploader.UploadAsset(new UploadableAsset(currentFile, File.ReadAllBytes(currentFile)), _directoryPath, ProcessNextFile);
    }
    
    private static void OnAllAssetsUploaded()
    {
        GameObject.DestroyImmediate(_s3Uploader.gameObject);
        Debug.Log("All assets uploaded!");
    }

    private static List<string> GetModifiedFileList(string sourcePath, string platform)
    {
        List<string> filesToUpload = new List<string>();
        // The list is looked up under the platform name plus "_modified_bundles"; a null result
        // yields an empty list.
        string[] modifiedBundles = GetCurrentModifiedBundleList(platform + "_modified_bundles");
        Debug.Log("[GetModifiedFileList] Files to Upload :");
        if (modifiedBundles != null)
        {
            for (int i = 0; i < modifiedBundles.Length; i++)
            {
                string fileName = modifiedBundles[i];

                Debug.Log(fileName);
                if (!string.IsNullOrEmpty(fileName))
                {
                    // Each bundle is sent with its .manifest. Example: names "a" and "b" give a,
                    // a.manifest, b, b.manifest, then Bundles and Bundles.manifest, all prefixed
                    // with sourcePath and "/".
                    string bundlePath = sourcePath + "/" + fileName;
                    filesToUpload.Add(bundlePath);
                    string manifestPath = bundlePath + ".manifest";
                    filesToUpload.Add(manifestPath);
                }
            }

            // The root manifest bundle is added only when at least one bundle changed.
            if (filesToUpload.Count > 0)
            {
                string bundlesManifestPath = sourcePath + "/" + AssetBundleManager.MANIFEST_BUNDLE_NAME;
                filesToUpload.Add(bundlesManifestPath);
                string bundlesManifest = bundlesManifestPath + ".manifest";
                filesToUpload.Add(bundlesManifest);
            }
        }

        return filesToUpload;
    }

    private static string[] GetCurrentModifiedBundleList(string key)
    {
        return null;
    }

    private static void ClearModifiedBundleList(string sourcePath, string platform)
    {
    }
}

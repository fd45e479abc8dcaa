using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Uploads files to the cloud store (UrlValues.GALLERY_UPLOAD_URL): each file is put under the folder it is given,
/// by its file name; onUploaded is called with that name once the store has it, onFailed (if given) when it does not.
/// </summary>
public class S3Interface : MonoBehaviour
{
    public void UploadAsset(UploadableAsset asset, string directory, Action<string> onUploaded, Action onFailed = null)
    {
        StartCoroutine(Upload(asset, directory, onUploaded, onFailed));
    }

    private IEnumerator Upload(UploadableAsset asset, string directory, Action<string> onUploaded, Action onFailed)
    {
        string fileName = Path.GetFileName(asset.fileName);
        string url = UrlValues.GALLERY_UPLOAD_URL + directory + fileName;

        using (UnityWebRequest request = new UnityWebRequest(url, "PUT", new DownloadHandlerBuffer(), new UploadHandlerRaw(asset.data)))
        {
            request.SetRequestHeader("Content-Type", "application/octet-stream");
            yield return request.SendWebRequest();

            if (request.isNetworkError || request.isHttpError)
            {
                Debug.LogErrorFormat("[S3Interface] Upload of {0} failed: {1}", fileName, request.error);
                if (onFailed != null)
                {
                    onFailed();
                }
            }
            else
            {
                Debug.Log("[S3Interface] Uploaded " + directory + fileName);
                onUploaded(fileName);
            }
        }
    }
}

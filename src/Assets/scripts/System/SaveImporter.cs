/*
 * Downloads a save file by name and hands its text to PersistanceSystem.DeserializeAndLoadData,
 * which replaces all stored data and then quits the application.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

public class SaveImporter : MonoBehaviour
{
    public void RequestSaveFile(string saveName)
    {
        StartCoroutine(DownloadFileRoutine(saveName));
    }

    IEnumerator DownloadFileRoutine(string filename)
    {
        UnityWebRequest request = UnityWebRequest.Get(string.Format(UrlValues.SAVE_URL, filename));
        yield return request.SendWebRequest();
        // Network and HTTP errors end here after logging, leaving stored data untouched.
        if (request.isNetworkError || request.isHttpError)
        {
            Debug.LogErrorFormat("Error downloading save file {0}, error is {1}", filename, request.error);
        }
        else
        {
            ParseSaveFile(request.downloadHandler.text);
        }
    }

    private void ParseSaveFile(string saveJson)
    {
        PersistanceSystem.DeserializeAndLoadData(saveJson);
    }
}

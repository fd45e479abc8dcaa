/*
 * Sends a DELETE for one JSON path of the save database, authenticated with the token held in the
 * credentials.
 */
using UnityEngine;

using System;
using UnityEngine.Networking;

public class DeleteDataRequestREST : FirebaseRESTRequest
{
    private FirebaseCredentials _credentials;
    private string _jsonTarget;

    public DeleteDataRequestREST(MonoBehaviour coroutineTarget, FirebaseCredentials credentials, Action success, Action<string> error)
        : base(coroutineTarget, success, error)
    {
        this._credentials = credentials;
    }

    /// <summary>
    /// Set the path before PerformRequest, because the URL is built only at send time. The path is
    /// inserted as it is before ".json", and the token is also read at send time, not at
    /// construction.
    /// </summary>
    public void SetData(string jsonTarget)
    {
        _jsonTarget = jsonTarget;
    }

    public override void PerformRequest()
    {
        SendDeleteDataRequest();
    }

    private void SendDeleteDataRequest()
    {
        Debug.LogWarning("[DeleteDataRequestREST] SendDeleteDataRequest");

        UnityWebRequest request = UnityWebRequest.Delete(string.Format("{0}{1}.json?auth={2}", "https://save-data.example/", _jsonTarget, _credentials.authToken));
        PerformRequest(request, true); // Just sent and forget
    }
}

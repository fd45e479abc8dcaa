/*
 * Sends one GET for the database path set through SetPath, retrying once with a new token on a
 * 401, and gives the raw response text to the read callback.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

// Reads the JSON kept at a path of the Realtime Database ("null" when nothing is there)
public class ReadDataRequestREST : FirebaseRESTRequest
{
    private FirebaseCredentials _credentials;
    private Action<string> _onReadSuccess;
    private string _path;

    /// <summary>
    /// The base gets no success callback; HandleRequestSuccess below passes the response text to
    /// _onReadSuccess instead.
    /// </summary>
    public ReadDataRequestREST(MonoBehaviour coroutineTarget, FirebaseCredentials credentials, Action<string> onSuccess, Action<string> onFailure)
        : base(coroutineTarget, null, onFailure)
    {
        this._credentials = credentials;
        this._onReadSuccess = onSuccess;
    }

    public void SetPath(string path)
    {
        _path = path;
    }

    public override void PerformRequest()
    {
        Debug.Log("[ReadDataRequestREST] PerformRequest " + _path);

        UnityWebRequest request = UnityWebRequest.Get(GetDatabaseUrl(_path, _credentials));
        PerformRequest(request, true);
    }

    protected override void HandleRequestSuccess()
    {
        _onReadSuccess(GetRequestResponse());
    }
}

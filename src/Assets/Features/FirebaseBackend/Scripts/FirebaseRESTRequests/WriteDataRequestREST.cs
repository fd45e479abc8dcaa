using System;
using UnityEngine;
using UnityEngine.Networking;

// Writes the children of a JSON object under a path of the Realtime Database, leaving the other children as they are (PATCH).
// A key may be a path below it ("/backup/12"). Where the device can't send PATCH (FirebaseUtil), a POST overridden to PATCH is sent instead.
public class WriteDataRequestREST : FirebaseRESTRequest
{
    private FirebaseCredentials _credentials;
    private string _path;
    private string _jsonData;

    public WriteDataRequestREST(MonoBehaviour coroutineTarget, FirebaseCredentials credentials, Action success, Action<string> error)
        : base(coroutineTarget, success, error)
    {
        this._credentials = credentials;
    }

    public void SetData(string path, string jsonData)
    {
        _path = path;
        _jsonData = jsonData;
    }

    public override void PerformRequest()
    {
        Debug.Log("[WriteDataRequestREST] PerformRequest " + _path);

        UnityWebRequest request;
        if (FirebaseUtil.IsPatchRequestMethodSupported())
        {
            request = CreateRequestWithJSON(GetDatabaseUrl(_path, _credentials), "PATCH", _jsonData);
        }
        else
        {
            request = CreateRequestWithJSON(GetDatabaseUrl(_path, _credentials) + "&x-http-method-override=PATCH", "POST", _jsonData);
        }

        PerformRequest(request, true);
    }
}

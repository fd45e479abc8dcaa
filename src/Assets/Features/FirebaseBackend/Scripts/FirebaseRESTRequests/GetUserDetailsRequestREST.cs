/*
 * Asks the auth API's getAccountInfo about the user the stored token belongs to, writes the answer
 * into the given credentials object, then reports success.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

// API docs : https://firebase.google.com/docs/reference/rest/auth/#section-get-account-info
// Reads the signed-in user's account : its id and whether its email was verified.
public class GetUserDetailsRequestREST : FirebaseRESTRequest
{
    private FirebaseCredentials _credentials;

    public GetUserDetailsRequestREST(MonoBehaviour coroutineTarget, FirebaseCredentials credentials, Action onSuccess, Action<string> onFailure)
        : base(coroutineTarget, onSuccess, onFailure)
    {
        this._credentials = credentials;
    }

    public override void PerformRequest()
    {
        string apiCallMethod = "getAccountInfo";
        Dictionary<string, object> APIDic = new Dictionary<string, object>();
        APIDic.Add("idToken", _credentials.authToken);

        PerformRequest(CreatePOSTRequestWithJSON(apiCallMethod, APIDic), false);
    }

    protected override void HandleRequestSuccess()
    {
        // Reads only the first entry of "users": localId becomes the user id and emailVerified the
        // verified flag, before the base calls onSuccess.
        JSONNode userNode = JSON.Parse(GetRequestResponse())["users"][0];
        _credentials.SetUserId(userNode["localId"].Value);
        _credentials.SetVerifiedEmail(userNode["emailVerified"].AsBool);

        base.HandleRequestSuccess();
    }
}

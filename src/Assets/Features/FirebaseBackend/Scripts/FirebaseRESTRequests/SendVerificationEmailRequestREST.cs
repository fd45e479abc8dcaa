/*
 * Builds a getOobConfirmationCode call of type VERIFY_EMAIL for the credentials' user and sends it
 * as a JSON POST through the base class, which was given the success and failure callbacks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// API docs : https://firebase.google.com/docs/reference/rest/auth/#section-send-email-verification
// Sends the signed-in user the email holding the link that verifies its address.
public class SendVerificationEmailRequestREST : FirebaseRESTRequest
{
    private FirebaseCredentials _credentials;

    public SendVerificationEmailRequestREST(MonoBehaviour coroutineTarget, FirebaseCredentials credentials, Action onSuccess, Action<string> onFailure)
        : base(coroutineTarget, onSuccess, onFailure)
    {
        this._credentials = credentials;
    }

    public override void PerformRequest()
    {
        string apiCallMethod = "getOobConfirmationCode";
        Dictionary<string, object> APIDic = new Dictionary<string, object>();
        APIDic.Add("requestType", "VERIFY_EMAIL");
        // The token is read when the request is made, not when this object is built, so it must be
        // current by then.
        APIDic.Add("idToken", _credentials.authToken);

        PerformRequest(CreatePOSTRequestWithJSON(apiCallMethod, APIDic), false);
    }
}

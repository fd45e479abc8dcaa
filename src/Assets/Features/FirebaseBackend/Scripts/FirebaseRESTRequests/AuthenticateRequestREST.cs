/*
 * Signs the user in through the auth REST API and stores the returned token and user ID in the
 * FirebaseCredentials it was given.
 */
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Networking;

using System;

public class AuthenticateRequestREST : FirebaseRESTRequest
{
    /// <summary>
    /// This is the caller's instance, and HandleRequestSuccess writes the token and user ID into
    /// it.
    /// </summary>
    private FirebaseCredentials _credentials;

    public AuthenticateRequestREST(MonoBehaviour coroutineTarget, FirebaseCredentials credentials, Action onSuccess, Action<string> onFailure)
        : base(coroutineTarget, onSuccess, onFailure)
    {
        this._credentials = credentials;
    }

    public override void PerformRequest()
    {
        UnityWebRequest request = null;
        // If either the email or the password is empty, an anonymous account is created instead of
        // signing in. returnSecureToken asks for an ID token in both cases.
        if (string.IsNullOrEmpty(_credentials.email) || string.IsNullOrEmpty(_credentials.password))
        {
            // API docs : https://firebase.google.com/docs/reference/rest/auth/#section-create-email-password 
            // Works but not documented : https://firebase.google.com/docs/reference/rest/auth/#section-sign-up-anonymously
            string apiCallMethod = "signupNewUser";
            Dictionary<string, object> APIDic = new Dictionary<string, object>();
            APIDic.Add("returnSecureToken", true);

            request = CreatePOSTRequestWithJSON(apiCallMethod, APIDic);
        }
        else
        {
            string apiCallMethod = "verifyPassword";
            Dictionary<string, object> APIDic = new Dictionary<string, object>();
            APIDic.Add("email", _credentials.email );
            APIDic.Add("password", _credentials.password);
            APIDic.Add("returnSecureToken", true);

            request = CreatePOSTRequestWithJSON(apiCallMethod, APIDic);
        }

        PerformRequest(request, false);
    }

    /// <summary>
    /// Reads idToken and localId from the JSON reply into the credentials and hands the token to
    /// FirebaseUtil.AuthController.SaveToken. All of this happens before base.HandleRequestSuccess
    /// runs.
    /// </summary>
    protected override void HandleRequestSuccess()
    {
        JSONNode rootNode = JSON.Parse(GetRequestResponse());
        _credentials.SetAuthToken(rootNode["idToken"].Value);
        _credentials.SetUserId(rootNode["localId"].Value);
        FirebaseUtil.AuthController.SaveToken(_credentials.authToken);

        base.HandleRequestSuccess();
    }

}

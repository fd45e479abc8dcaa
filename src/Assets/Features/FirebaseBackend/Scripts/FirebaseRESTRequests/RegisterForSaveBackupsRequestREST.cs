/*
 * Signs up a new email-and-password account, moves the given credentials over to it, persists the
 * login and marks the backup as pending verification, then chains a
 * SendVerificationEmailRequestREST.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

// API docs : https://firebase.google.com/docs/reference/rest/auth/#section-create-email-password
// Creates the player's own account with its email and password, signs the player in with it, keeps the details
// (save backup pending the verification of the email) and sends the verification email.
public class RegisterForSaveBackupsRequestREST : FirebaseRESTRequest
{
    private FirebaseCredentials _credentials;
    private string _email;
    private string _password;

    public RegisterForSaveBackupsRequestREST(MonoBehaviour coroutineTarget, FirebaseCredentials credentials, Action onSuccess, Action<string> onFailure)
        : base(coroutineTarget, onSuccess, onFailure)
    {
        this._credentials = credentials;
    }

    /// <summary>
    /// Must be called before PerformRequest; both values go into the sign-up body.
    /// </summary>
    public void SetSubscriptionInfo(string email, string password)
    {
        _email = email;
        _password = password;
    }

    public override void PerformRequest()
    {
        string apiCallMethod = "signupNewUser";
        Dictionary<string, object> APIDic = new Dictionary<string, object>();
        APIDic.Add("email", _email);
        APIDic.Add("password", _password);
        // returnSecureToken makes the response carry the idToken read below.
        APIDic.Add("returnSecureToken", true);

        PerformRequest(CreatePOSTRequestWithJSON(apiCallMethod, APIDic), false);
    }

    protected override void HandleRequestSuccess()
    {
        Debug.Log("[RegisterForSaveBackupsRequestREST] Registered " + _email);

        JSONNode rootNode = JSON.Parse(GetRequestResponse());
        // The credentials switch to this non-anonymous, unverified account and its new token and
        // id before anything is persisted.
        _credentials.SetLoginDetails(_email, _password);
        _credentials.SetAnonymous(false);
        _credentials.SetVerifiedEmail(false);
        _credentials.SetAuthToken(rootNode["idToken"].Value);
        _credentials.SetUserId(rootNode["localId"].Value);
        FirebaseUtil.AuthController.SaveToken(_credentials.authToken);

        // Email and password are persisted as given, with the verified flag stored as the text
        // "false".
        PersistanceSystem.PersistData(PersistanceKey.SAVE_USER, _email);
        PersistanceSystem.PersistData(PersistanceKey.SAVE_PASS, _password);
        PersistanceSystem.PersistData(PersistanceKey.IS_USER_EMAIL_VERIFIED, "false");
        FirebaseUtil.AuthController.SetSaveBackupStatus(SaveBackupStatus.PENDING_VERIFICATION);

        // The caller's onSuccess runs only once the verification email request succeeds, through
        // base.HandleRequestSuccess; if that request fails, onFailure runs while the account and
        // persisted data stay in place.
        SendVerificationEmailRequestREST verificationRequest = new SendVerificationEmailRequestREST(GetCoroutineTarget(), _credentials,
            base.HandleRequestSuccess, HandleRequestFailure);
        verificationRequest.PerformRequest();
    }
}

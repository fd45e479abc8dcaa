using System;
using System.Collections.Generic;
using UnityEngine;

// API docs : https://firebase.google.com/docs/reference/rest/auth/#section-send-password-reset-email
// Sends the email that lets the owner of an address choose a new password.
public class SendPasswordReminderRequestREST : FirebaseRESTRequest
{
    private string _email;

    public SendPasswordReminderRequestREST(MonoBehaviour coroutineTarget, string email, Action onSuccess, Action<string> onFailure)
        : base(coroutineTarget, onSuccess, onFailure)
    {
        this._email = email;
    }

    public override void PerformRequest()
    {
        string apiCallMethod = "getOobConfirmationCode";
        Dictionary<string, object> APIDic = new Dictionary<string, object>();
        APIDic.Add("requestType", "PASSWORD_RESET");
        APIDic.Add("email", _email);

        PerformRequest(CreatePOSTRequestWithJSON(apiCallMethod, APIDic), false);
    }
}

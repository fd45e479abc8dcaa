using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

// Deletes all of the player's data kept by Firebase : the registration that links the account to the moshling code,
// the saved data of that code, then the player's own account (https://firebase.google.com/docs/reference/rest/auth/#section-delete-account).
public class DeleteSaveBackupsRequest : FirebaseRESTRequest
{
    private enum Step { REGISTRATION, SAVED_DATA, ACCOUNT, DONE }

    private FirebaseCredentials _credentials;
    private Step _step;

    public DeleteSaveBackupsRequest(MonoBehaviour coroutineTarget, FirebaseCredentials credentials, Action onSuccess, Action<string> onFailure)
        : base(coroutineTarget, onSuccess, onFailure)
    {
        this._credentials = credentials;
        _step = Step.REGISTRATION;
        SkipStepsWithNothingToDelete();
    }

    public override void PerformRequest()
    {
        Debug.Log("[DeleteSaveBackupsRequest] PerformRequest " + _step);

        switch (_step)
        {
            case Step.REGISTRATION:
                PerformRequest(UnityWebRequest.Delete(GetDatabaseUrl(string.Format("{0}/{1}", "registrations", _credentials.userId), _credentials)), true);
                break;

            case Step.SAVED_DATA:
                PerformRequest(UnityWebRequest.Delete(GetDatabaseUrl(string.Format("{0}/{1}", "moshlingdata", _credentials.moshlingCode), _credentials)), true);
                break;

            case Step.ACCOUNT:
                string apiCallMethod = "deleteAccount";
                Dictionary<string, object> APIDic = new Dictionary<string, object>();
                APIDic.Add("idToken", _credentials.authToken);
                PerformRequest(CreatePOSTRequestWithJSON(apiCallMethod, APIDic), false);
                break;

            default:
                base.HandleRequestSuccess();
                break;
        }
    }

    protected override void HandleRequestSuccess()
    {
        _step++;
        SkipStepsWithNothingToDelete();
        PerformRequest();
    }

    // A step without its key would delete the whole folder; the shared anonymous account is never deleted
    private void SkipStepsWithNothingToDelete()
    {
        while ((_step == Step.REGISTRATION && string.IsNullOrEmpty(_credentials.userId)) ||
               (_step == Step.SAVED_DATA && string.IsNullOrEmpty(_credentials.moshlingCode)) ||
               (_step == Step.ACCOUNT && _credentials.isAnonymous))
        {
            _step++;
        }
    }
}

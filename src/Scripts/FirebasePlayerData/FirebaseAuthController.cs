/*
 * Handles Firebase sign-in over REST for cloud save backups. It picks email or anonymous login
 * details from persisted values, then reuses a stored token while it is still fresh or
 * authenticates again, and finally reports through the callback given to Init or Setup. Init must
 * run first; before that, Setup just calls its callback. The credentials object is passed to every
 * request class built here, and a snapshot of the last credentials that authenticated is kept so
 * that a failed retrieval can put them back. Registration, verification checks, retrieval by email
 * and deletion each chain REST requests, with each callback starting the next step and errors
 * shown in a pop-up.
 */
using System;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Networking;
using DG.Tweening;


public class FirebaseAuthController : MonoBehaviour
{
    
    /// <summary>
    /// Snapshot refreshed on each successful authentication. OnFailToRetrieveUserData copies it
    /// back into credentials, so a failed email retrieval leaves the previous login in place.
    /// </summary>
    private FirebaseCredentials _savedLastSuccessCredentials;
    
    /// <summary>
    /// DISABLED means an anonymous player, PENDING_VERIFICATION means registered but not yet
    /// verified, and ENABLED means verified. It is set by InitCredentials, the verification check,
    /// LoadSuccess and ResetToAnonymousState.
    /// </summary>
    public SaveBackupStatus saveBackupStatus { get; private set; }
    public FirebaseCredentials credentials { get; private set; }
    private GameModel _gameModel;
    
    /// <summary>
    /// _onSuccess and _onFail hold callbacks across asynchronous chains (deletion, email change,
    /// retrieval). Only LoadSuccess clears them.
    /// </summary>
    private Action _onSuccess;
    private Action<string> _onFail;
    
    /// <summary>
    /// Replaced on every Setup call. It is invoked when the token is reused, when authentication
    /// succeeds or reports off_line, or when offline. It is not invoked after any other
    /// authentication error.
    /// </summary>
    private Action _onSetupSuccess;
    
    private Canvas _popUpcanvas;
    /// <summary>
    /// False until Init runs. A Setup call before that skips all work and calls its callback
    /// straight away.
    /// </summary>
    private bool _isInit;
    
    /// <summary>
    /// Counts ReAuthenticateUser calls since the last successful authentication. Calls one and two
    /// run Setup, the third fails without trying, and OnAuthenticateUserSuccess resets the count to
    /// 0.
    /// </summary>
    private int _reAuthenticateTrialAmount;


    /// <summary>
    /// Must run before the other methods. It prepares the save controller with the same model and
    /// canvas, keeps them for moshling lookups and error pop-ups, marks the controller ready and
    /// starts Setup.
    /// </summary>
    public void Init(GameModel gameModel, Action onSetupSuccess,Canvas popUpcanvas)
    {
        Debug.Log("[FirebaseAuthController] Setup");
        FirebaseUtil.TestForPatchRequestMethodSupport();
        FirebaseUtil.SaveController.Init(gameModel,popUpcanvas);
        _gameModel = gameModel;
        _popUpcanvas = popUpcanvas;
        _isInit = true;
        Setup(onSetupSuccess);
    }

    /// <summary>
    /// ReAuthenticateUser also calls this with a new callback. When online and DateTimeController
    /// reports online time, it records the launch month, rebuilds credentials from persisted data
    /// and then either reuses a stored token or authenticates. Otherwise it resets credentials,
    /// marks Firebase auth as not set up and still calls the callback so the game continues
    /// offline.
    /// </summary>
    public void Setup(Action onSetupSuccess)
    {
        Debug.LogWarning("[FirebaseAuthController] Setup");
        
        _onSetupSuccess = onSetupSuccess;
        
        if (!_isInit)
        {
            onSetupSuccess();
            return;
        }
        if (OffLineController.isOnline && DateTimeController.IsOnLineTime)
        {
            GetLaunchTimeDate();
            // New objects on every online setup, so the snapshot stays empty until an
            // authentication succeeds.
            credentials = new FirebaseCredentials();
            _savedLastSuccessCredentials = new FirebaseCredentials();
            InitCredentials();
            // A token accepted by TryToReUseOldToken skips the network login.
            if(!credentials.authTokenSet)
            {
                Debug.LogWarning("[FirebaseAuthController] NO Token set");
                AuthenticateUser(OnAuthenticateUserSuccess, OnAuthenticateUserFailed);
            }
            else
            {
                Debug.LogWarning("[FirebaseAuthController] Using old Token");
                OnAuthenticateUserSuccess();
            }
        }
        else
        {
            // Credentials are still created offline so that other code reading them has an object.
            credentials = new FirebaseCredentials();
            credentials.Reset();
            Debug.LogWarning("[FirebaseAuthController] DateTimeController is OffLine");
            OffLineController.SetFirebaseAuthSetupState(false);
            _onSetupSuccess();
        }
    }
    
    /// <summary>
    /// Stores the server month and year as month_year with no zero padding, for example month 3
    /// gives a value starting with 3_.
    /// </summary>
    private void GetLaunchTimeDate()
    {
        DateTime serverTime = DateTimeController.ServerTime; 
        string date = $"{serverTime.Month}_{serverTime.Year}"; 
        PersistanceSystem.PersistData(PersistanceKey.SAVE_DATA_DATE, date);
    }
    
    /// <summary>
    /// A stored email and password mean a registered player, whose status then depends on the
    /// persisted verification flag. Anything else falls back to the anonymous account. The stored
    /// token is then offered for reuse.
    /// </summary>
    private void InitCredentials()
    {
        Debug.Log("[FirebaseAuthController] InitEmailCredentials ");

        credentials.SetMoshlingCode(GetMoshlingCode(_gameModel));
        string email = PersistanceSystem.GetValueFor(PersistanceKey.SAVE_USER);
        string password = PersistanceSystem.GetValueFor(PersistanceKey.SAVE_PASS);
        
        Debug.LogWarning("[FirebaseAuthController] email : " + email);
        
        
        if (!string.IsNullOrEmpty(email) && !string.IsNullOrEmpty(password))
        {
            // bool.Parse expects the flag stored as true or false. ResetToAnonymousState and
            // LoadSuccess write it that way.
            bool isEmailVerified =
                bool.Parse(PersistanceSystem.GetValueFor(PersistanceKey.IS_USER_EMAIL_VERIFIED));
            
            credentials.SetVerifiedEmail(isEmailVerified);
            
            Debug.LogWarning("[FirebaseAuthController] SetVerifiedEmail : " + isEmailVerified);
            
            if (isEmailVerified) saveBackupStatus = SaveBackupStatus.ENABLED;
            // Player registered but didn't verif in email they got
            else saveBackupStatus = SaveBackupStatus.PENDING_VERIFICATION;
        }
        else saveBackupStatus = SaveBackupStatus.DISABLED;
            
        // Both registered states log in with the stored email and password. Only DISABLED uses the
        // anonymous account.
        if (saveBackupStatus == SaveBackupStatus.ENABLED ||
            saveBackupStatus == SaveBackupStatus.PENDING_VERIFICATION)
        {
            credentials.SetAnonymous(false);
            credentials.SetLoginDetails(email, password);
        }
        else SetupForAnonymousLogin();
        
        TryToReUseOldToken();
        
        Debug.LogWarning("[FirebaseAuthController] isAnonymous : " + credentials.isAnonymous);
        
    }
    
    /// <summary>
    /// Leaves the token unset when none is stored or its saved expiry has passed, which makes Setup
    /// authenticate again.
    /// </summary>
    private void TryToReUseOldToken()
    {
        Debug.Log("[FirebaseAuthController] TryToReUseOldToken");
        
        string token = PersistanceSystem.GetValueFor(PersistanceKey.SAVE_TOKEN);

        if (!string.IsNullOrEmpty(token))
        {
            if (!IsTokenExpired())
            {
                credentials.SetAuthToken(token);
            }
            else
            {
                Debug.Log("[FirebaseAuthController] Token is expired");
            }
        }
        else
        {
            Debug.Log("[FirebaseAuthController] No Token found");
        }
    }
    
    /// <summary>
    /// Stores the new token with its expiry so that later Setup calls can reuse it.
    /// </summary>
    public void SaveToken(string authToken)
    {
        PersistanceSystem.PersistData(PersistanceKey.SAVE_TOKEN, authToken);
        SetTokenTime();
    }
    
    private void SetTokenTime()
    {
        // Expiry is 55 minutes after the current server time. A token saved at 10:00 server time
        // counts as expired from 10:55.
        DateTime expireTime = DateTimeController.ServerTime.AddMinutes(55);
        // Written with DateTime.ToString and read back with DateTime.Parse, both using the current
        // culture.
        PersistanceSystem.PersistData(PersistanceKey.SAVE_TOKEN_TIME, expireTime.ToString());
    }

    /// <summary>
    /// A missing or blank expiry counts as expired. ReAuthenticateUser blanks it to force a new
    /// login.
    /// </summary>
    public bool IsTokenExpired()
    {
        string timestamp = PersistanceSystem.GetValueFor(PersistanceKey.SAVE_TOKEN_TIME);
        if (string.IsNullOrEmpty(timestamp))
        {
            return true;
        }
        
        DateTime expireTime = new DateTime();
        expireTime = DateTime.Parse(timestamp);

        // The >= comparison makes a token expired at the exact expiry instant.
        return DateTimeController.ServerTime >= expireTime;
    }
    
    /// <summary>
    /// Anonymous login details come from the firebase array in the codes config. Entries 0 and 1
    /// joined with @ form the email, and entry 2 is the password.
    /// </summary>
    private void SetupForAnonymousLogin()
    {
        var codes =  JSON.Parse(VersionManager.GetConfig(VersionID.codes))["firebase"].AsArray;
        string user = codes[0].Value+"@"+codes[1].Value;
        string password = codes[2];
        
        credentials.SetAnonymous(true);
        credentials.SetLoginDetails(user,password);
    }

    public void SetSaveBackupStatus(SaveBackupStatus saveBackupStatus)
    {
        this.saveBackupStatus = saveBackupStatus;
    }
    
    /// <summary>
    /// Returns the adopted moshling's code, or an empty string when no moshling is adopted. The
    /// gift and friend paths in the other controllers are keyed by this code.
    /// </summary>
    private string GetMoshlingCode(GameModel gameModel)
    {
        MoshlingModel adoptedMoshling = gameModel.MoshlingLibrary.GetAdoptedMoshling();

        if (adoptedMoshling != null)
        {
            return adoptedMoshling.moshlingInfo.code;
        }

        return "";
    }
    
    /// <summary>
    /// Blanks the stored token expiry so Setup cannot reuse the old token, then reruns Setup with
    /// onSuccess as its callback. onFail is only used here: when offline, or when the attempt count
    /// reaches 3.
    /// </summary>
    public void ReAuthenticateUser(Action onSuccess, Action<string> onFail)
    {
        Debug.LogWarning($"[FirebaseAuthController] ReAuthenticateUser {_reAuthenticateTrialAmount}");

        if (OffLineController.isOnline)
        {
            _reAuthenticateTrialAmount++;
            PersistanceSystem.PersistData(PersistanceKey.SAVE_TOKEN_TIME, "");
            
            if (_reAuthenticateTrialAmount < 3)
            {
                Setup(onSuccess);
            }
            else
            {
                onFail("off_line");
            }
        }
        else
        {
            Debug.LogError($"[FirebaseAuthController] ReAuthenticateUser off_line");
            onFail("off_line");
        }
    }
    
    /// <summary>
    /// Runs one REST login with the current credentials. The request calls back onSuccess, or
    /// onFail with an error key.
    /// </summary>
    private void AuthenticateUser(Action onSuccess, Action<string> onFail)
    {
        Debug.LogWarning("[FirebaseAuthController] AuthenticateUser");

        AuthenticateRequestREST request = new AuthenticateRequestREST(this, credentials, onSuccess, onFail);
        request.PerformRequest();
    }
    
    /// <summary>
    /// Resets the retry count, snapshots the working credentials, flags auth as set up and may
    /// start the background registration check. It then returns control to Setup's caller.
    /// </summary>
    private void OnAuthenticateUserSuccess()
    {
        Debug.LogWarning("[FirebaseAuthController] OnAuthenticateUserSuccess");
        _reAuthenticateTrialAmount = 0;

        _savedLastSuccessCredentials.Copy(credentials);

        OffLineController.SetFirebaseAuthSetupState(true);
        ShouldCheckCorrectRegistration();
        _onSetupSuccess();
    }

    /// <summary>
    /// An off_line key is treated like Setup's offline branch, so the game continues. Any other key
    /// shows the error pop-up, and Setup's callback is not called.
    /// </summary>
    private void OnAuthenticateUserFailed(string errorMessageKey)
    {
        Debug.LogWarning("[FirebaseAuthController] OnAuthenticateUserFailed");
        
        if (errorMessageKey != "off_line")
        {
            if(credentials !=null)
            {
                Debug.LogError($"[FirebaseAuthController] online an login error {credentials.email}");
            }
            else
            {
                Debug.LogError($"[FirebaseAuthController] creadential is null ");
            }
            OnError(errorMessageKey);
        }
        else
        {
            Debug.LogWarning("[FirebaseAuthController] OFFLINE");
            OffLineController.SetFirebaseAuthSetupState(false);
            _onSetupSuccess();
        }
    }
    
    /// <summary>
    /// Blanking SAVE_USER and SAVE_PASS makes the next InitCredentials choose anonymous login. The
    /// verification flag is written as false rather than blank so bool.Parse can still read it.
    /// This method does not authenticate; ReAuthenticateAsAnonymous does that next.
    /// </summary>
    public void ResetToAnonymousState()
    {
        Debug.Log("[FirebaseAuthController] ResetToAnonymousState");
        
        saveBackupStatus = SaveBackupStatus.DISABLED;
        
        PersistanceSystem.PersistData(PersistanceKey.SAVE_USER, "");
        PersistanceSystem.PersistData(PersistanceKey.SAVE_PASS, "");
        PersistanceSystem.PersistData(PersistanceKey.IS_USER_EMAIL_VERIFIED, "false");

        credentials.Reset();
        credentials.SetMoshlingCode(GetMoshlingCode(_gameModel));
        SetupForAnonymousLogin();
    }
    
    /// <summary>
    /// The request gets the current credentials plus the supplied email and password.
    /// saveBackupStatus is not changed here.
    /// </summary>
    public void RegisterUser(string email, string password ,Action onSuccess, Action<string> onFail)
    {
        Debug.Log("[FirebaseAuthController] RegisterUser ");
        
        RegisterForSaveBackupsRequestREST request = new RegisterForSaveBackupsRequestREST(this, credentials, onSuccess, onFail);
        request.SetSubscriptionInfo(email,password);
        request.PerformRequest();
    }
    
    public void ResendVerificationEmail(Action onSuccess, Action<string> onFail)
    {
        Debug.Log("[FirebaseAuthController] ResendVerificationEmail");
        
        SendVerificationEmailRequestREST request = new SendVerificationEmailRequestREST(this, credentials, onSuccess, onFail);
        request.PerformRequest();
    }
    
    /// <summary>
    /// Does nothing unless the status is PENDING_VERIFICATION, so it can be called repeatedly. The
    /// callback only ever receives true.
    /// </summary>
    public void CheckForEmailVerification(Action<bool> onStatusChangedCallback = null)
    {
        Debug.Log("[SaveBackupOptInController] CheckForEmailVerification");
        
        if (saveBackupStatus == SaveBackupStatus.PENDING_VERIFICATION) CheckUserEmailVerificationStatus(onStatusChangedCallback);
    }
    
    /// <summary>
    /// Loads account details into credentials. Once isVerified is true, it enables backups,
    /// persists the flag and writes the registrations entry that links the account to the moshling
    /// code. If not verified, nothing changes.
    /// </summary>
    private void CheckUserEmailVerificationStatus(Action<bool> onStatusChangedCallback = null)
    {
        Debug.LogWarning("[FirebaseAuthController] CheckUserEmailVerificationStatus");
        Debug.LogWarning("[FirebaseAuthController] credentials email " + credentials.email);
        Debug.LogWarning("[FirebaseAuthController] credentials isAnonymous " + credentials.isAnonymous);
        GetUserDetailsRequestREST request = new GetUserDetailsRequestREST(this, credentials, () =>
        {
            if (credentials.isVerified)
            {
                SetSaveBackupStatus(SaveBackupStatus.ENABLED);
                PersistanceSystem.PersistData(PersistanceKey.IS_USER_EMAIL_VERIFIED, "true");
                
                CreateDirectoryEntry();
                
                onStatusChangedCallback?.Invoke(true);
            }
            else
            {
                Debug.LogWarning("[FirebaseAuthController] NOT VERIFIED");
            
            }
        }, _onFail);

        request.PerformRequest();
    }
    
    /// <summary>
    /// Writes registrations/&lt;userId&gt; as a JSON object with the single key 0 holding the
    /// moshling code, so code ABC gives {"0":"ABC"}. Firebase returns such integer-keyed objects as
    /// arrays, which is why the readers take element 0.
    /// </summary>
    private void CreateDirectoryEntry()
    {
        Debug.LogWarning("[FirebaseAuthController] CreateDirectoryEntry ");

        // Both values are needed for the path and body. If either is missing, an error pop-up is
        // shown and nothing is written.
        if (string.IsNullOrEmpty(credentials.userId) || string.IsNullOrEmpty(credentials.moshlingCode))
        {
            OnError("UserId Not found, Please contact Customer support!");
            return;
        }
        
        string firebaseKey = string.Format("{0}/{1}", "registrations", credentials.userId);
        string firebaseValue = "{" + String.Format("\"{0}\":\"{1}\"", 0, credentials.moshlingCode) + "}";

        // On success, OnDirectoryEntrySuccess saves user data immediately. On failure, the error
        // pop-up is shown.
        WriteDataRequestREST request = new WriteDataRequestREST(this, credentials, OnDirectoryEntrySuccess, OnError);
        request.SetData(firebaseKey, firebaseValue);
        request.PerformRequest();
    }

    /// <summary>
    /// Reloads account details into credentials through the request class, then calls onSuccess.
    /// </summary>
    public void RefreshUserId(Action onSuccess, Action<string> onFail)
    {
        Debug.LogWarning("[FirebaseAuthController] GetUserId");

        GetUserDetailsRequestREST request = new GetUserDetailsRequestREST(this, credentials, ()=>
        {
            onSuccess.Invoke();
        },onFail);

        request.PerformRequest();
    }
    
    private void OnDirectoryEntrySuccess()
    {
        Debug.Log("[FirebaseAuthController] OnDirectoryEntrySuccess ");
        FirebaseUtil.SaveController.SaveUserDataNow(true);
    }
    
    /// <summary>
    /// Built from the email alone rather than from the stored credentials.
    /// </summary>
    public void SendPasswordReminder(string email, Action onComplete, Action<string> onFail)
    {
        Debug.Log("[FirebaseAuthController] SendPasswordReminder ");
        
        SendPasswordReminderRequestREST request = new SendPasswordReminderRequestREST(this, email, onComplete, onFail);
        request.PerformRequest();
    }
    
    /// <summary>
    /// After the backup data is deleted, the account drops to anonymous and logs in again.
    /// onSuccess is kept in _onSuccess and fires only when that anonymous login succeeds.
    /// </summary>
    public void DeleteAllPlayerData(Action onSuccess)
    {
        Debug.Log("[FirebaseAuthController] DeleteAllPlayerData");
        
        _onSuccess = onSuccess;
        var request = new DeleteSaveBackupsRequest(this, credentials, OnDeletePlayerDataSuccess, OnError);
        request.PerformRequest();
    }

    private void OnDeletePlayerDataSuccess()
    {
        Debug.LogWarning("[FirebaseAuthController] OnDeletePlayerDataSuccess");
        ReAuthenticateAsAnonymous();
    }
    
    /// <summary>
    /// Drops the stored registration and logs in anonymously. onSuccess fires after that login
    /// succeeds.
    /// </summary>
    public void ChangeRegistrationEmail(Action onSuccess)
    {
        Debug.Log("[FirebaseAuthController] ChangeRegistrationEmail");
        
        _onSuccess = onSuccess;
        ReAuthenticateAsAnonymous();
    }
    
    /// <summary>
    /// Used by deletion and by email change. It resets persisted login details and authenticates
    /// anonymously with the callback held in _onSuccess; errors show a pop-up.
    /// </summary>
    private void ReAuthenticateAsAnonymous()
    {
        Debug.LogWarning("[FirebaseAuthController] ReAuthenticateAsAnonymous");
        ResetToAnonymousState();
        AuthenticateUser(_onSuccess, OnError);
    }
    
    /// <summary>
    /// The chain runs login, then GetCodeLinkedToEmail, then OnReadCodeLinkedToEmail, then the save
    /// controller's load, then LoadSuccess. A failure in the login, the read or the load restores
    /// the last successful credentials and calls onFail.
    /// </summary>
    public void RetrieveUserData(string email, string password, Action onSuccess, Action<string> onFail)
    {
        Debug.LogWarning("[FirebaseAuthController] RetrieveUserData");

        // The working credentials are overwritten here. The last successful ones survive only in
        // _savedLastSuccessCredentials.
        credentials.Reset();
        credentials.SetLoginDetails(email, password);
        credentials.SetMoshlingCode(GetMoshlingCode(_gameModel));
        _onSuccess = onSuccess;
        _onFail = onFail;

        AuthenticateUser(GetCodeLinkedToEmail, OnFailToRetrieveUserData);
    }
    
    private void GetCodeLinkedToEmail()
    {
        Debug.LogWarning("[FirebaseAuthController] GetCodeLinkedToEmail");
        
        // Without a userId there is no registrations path. The pop-up is shown and neither stored
        // callback runs.
        if (string.IsNullOrEmpty(credentials.userId))
        {
            OnError("UserId Not found, Please contact Customer support!");
            return;
        }
        
        string directoryPath = string.Format("{0}/{1}", "registrations", credentials.userId);
        var request = new ReadDataRequestREST(this, FirebaseUtil.AuthController.credentials, OnReadCodeLinkedToEmail, OnFailToRetrieveUserData);
        request.SetPath(directoryPath);
        request.PerformRequest();
    }
    
    private void OnReadCodeLinkedToEmail(string data)
    {
        Debug.Log("[FirebaseAuthController] OnReadCodeLinkedToEmail");
        
        // Firebase returns the text null for a missing path, so both an empty body and null mean
        // no linked code.
        if (!string.IsNullOrEmpty(data) && data != "null")
        {
            // The entry written as {"0":code} comes back as a one-element array, so element 0 is
            // the code.
            JSONArray rawResponse = JSONNode.Parse(data).AsArray;
            string code = rawResponse[0];

            if (!string.IsNullOrEmpty(code))
            {
                credentials.SetMoshlingCode(code);
                // The load uses the code just read, which replaces the one taken from the adopted
                // moshling.
                FirebaseUtil.SaveController.LoadAllDataFromCloud(LoadSuccess, OnFailToRetrieveUserData);
            }
            else
            {
                OnFailToRetrieveUserData("NO_DATA");
            }
        }
        else
        {
            OnFailToRetrieveUserData("NO_DATA");
        }
    }
    
    /// <summary>
    /// Puts back the credentials that last authenticated, then reports the error to
    /// RetrieveUserData's caller.
    /// </summary>
    private void OnFailToRetrieveUserData(string error)
    {
        credentials.Copy(_savedLastSuccessCredentials);
        
        _onFail(error);
    }
    
    /// <summary>
    /// The email and password are persisted only after the cloud load succeeds. The account is then
    /// marked verified, so the next Setup logs in with them at status ENABLED.
    /// </summary>
    private void LoadSuccess()
    {
        Debug.LogWarning("[FirebaseAuthController] LoadSuccess");
        
        PersistanceSystem.PersistData(PersistanceKey.SAVE_USER, credentials.email);
        PersistanceSystem.PersistData(PersistanceKey.SAVE_PASS, credentials.password);
        PersistanceSystem.PersistData(PersistanceKey.IS_USER_EMAIL_VERIFIED, "true");

        saveBackupStatus = SaveBackupStatus.ENABLED;

        // The callbacks are cleared after use so a later chain cannot fire them again.
        _onSuccess?.Invoke();
        // Reset Callbacks
        _onSuccess = null;
        _onFail = null;
    }
    
    /// <summary>
    /// Shows a generic error pop-up on the canvas given to Init, using errorMessageKey as the
    /// message key. Dismissing it does nothing else.
    /// </summary>
    private void OnError(string errorMessageKey)
    {
        ErrorPopUpView view = Instantiate(Singleton<AssetBundleLibrary>.Instance.LoadErrorPopUpPrefab(), _popUpcanvas.transform);
        view.Setup("ui_save_generic_error_title", errorMessageKey, () => { });
    }
    
    /// <summary>
    /// Skipped once DirectoryEntryExist has stored true in HAS_VERIFIED_REGISTRATION. bool.Parse
    /// expects that flag to hold true or false.
    /// </summary>
    private void ShouldCheckCorrectRegistration()
    {
        Debug.Log("[FirebaseAuthController] ShouldCheckCorrectRegistration");
        // Only proceed if they signed in with email and they have a backup enabled
        if (!credentials.isAnonymous && saveBackupStatus == SaveBackupStatus.ENABLED && !bool.Parse(PersistanceSystem.GetValueFor(PersistanceKey.HAS_VERIFIED_REGISTRATION)))
        {
            CheckCorrectRegistration();
        }
    }

    /// <summary>
    /// A background check whose errors from both requests are ignored. If the account is verified
    /// and has a userId, it reads registrations/&lt;userId&gt; and passes the result to
    /// DirectoryEntryExist.
    /// </summary>
    private void CheckCorrectRegistration()
    {
        Debug.LogWarning($"[FirebaseAuthController] CheckCorrectRegistration ");

        if (!OffLineController.isOnline)
            return;

        GetUserDetailsRequestREST request = new GetUserDetailsRequestREST(this, credentials, () =>
        {
            if (credentials.isVerified)
            {
                Debug.Log($"[FirebaseAuthController] GetUserDetails found : {credentials.userId}");
                if (!string.IsNullOrEmpty(credentials.userId))
                {
                    string directoryPath = string.Format("{0}/{1}", "registrations",
                        credentials.userId);
                    ReadDataRequestREST readRequest = new ReadDataRequestREST(this, FirebaseUtil.AuthController.credentials,
                        DirectoryEntryExist, (error) => { });
                    readRequest.SetPath(directoryPath);
                    readRequest.PerformRequest();
                }
            }
        }, (er) => { });
        request.PerformRequest();
    }

    /// <summary>
    /// Marks the check as done before comparing, so it is not repeated even when a correction is
    /// needed. A matching code only sends an ok analytics event. A missing or different code sends
    /// error and rewrites the entry through CreateDirectoryEntry.
    /// </summary>
    private void DirectoryEntryExist(string data)
    {
        PersistanceSystem.PersistData(PersistanceKey.HAS_VERIFIED_REGISTRATION, "true");
        string code = "";
        if (!string.IsNullOrEmpty(data) && data != "null")
        {
            JSONArray rawResponse = JSONNode.Parse(data).AsArray;
            string moshCode = rawResponse[0];

            if (!string.IsNullOrEmpty(moshCode))
            {
                code = moshCode;
            }
        }

        if (code == FirebaseUtil.AuthController.credentials.moshlingCode)
        {
            Singleton<EventManager>.Instance.TriggerEvent(
                new FacebookAnalyticEvent(AnalyticNames.CHECK_REGISTRATION, new()
                {
                    {"CheckCorrectRegistration", "ok"}
                }));
        }
        else
        {
            Debug.LogError($"[FirebaseAuthController] Something is wrong, correcting ....");
            
            Singleton<EventManager>.Instance.TriggerEvent(
                new FacebookAnalyticEvent(AnalyticNames.CHECK_REGISTRATION, new()
                {
                    {"CheckCorrectRegistration", "error"}
                }));
            
            CreateDirectoryEntry();
        }
    }

    /// <summary>
    /// Returns false only when the credentials have no code but an adopted moshling exists. When no
    /// moshling is adopted, it returns true.
    /// </summary>
    public bool IsMoshlingCodeCredentialSet()
    {
        if (!string.IsNullOrEmpty(FirebaseUtil.AuthController.credentials.moshlingCode))
        {
            return true;
        }

        if (_gameModel.MoshlingLibrary.GetAdoptedMoshling() != null)
        {
            return false;
        }

        return true;
    }
   
}

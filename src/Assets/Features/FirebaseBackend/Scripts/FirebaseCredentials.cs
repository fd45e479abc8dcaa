/*
 * Holds the current sign-in state for the backend: the auth token, user ID, login email and
 * password, a moshling code, and the verified and anonymous flags. All properties have private
 * setters, so other code changes them only through the Set methods, Copy or Reset. Most of these
 * methods log a warning, so credential changes show in the log.
 */
using UnityEngine;

public class FirebaseCredentials
{
    public string authToken { get; private set; }
    public bool authTokenSet { get; private set; }

    public string email { get; private set; }
    public string password { get; private set; }
    public string moshlingCode { get; private set; }
    public bool isVerified { get; private set; }
    public string userId { get; private set; }
    public bool isAnonymous { get; private set; }

    /// <summary>
    /// Copies every field from another instance; a null argument leaves this one unchanged.
    /// </summary>
    public void Copy(FirebaseCredentials firebaseCredentials)
    {
        if (firebaseCredentials != null)
        {
            Debug.LogWarning("[FirebaseCredentials] Copy");
            this.authToken = firebaseCredentials.authToken;
            this.authTokenSet = firebaseCredentials.authTokenSet;
            this.email = firebaseCredentials.email;
            this.password = firebaseCredentials.password;
            this.moshlingCode = firebaseCredentials.moshlingCode;
            this.isVerified = firebaseCredentials.isVerified;
            this.userId = firebaseCredentials.userId;
            this.isAnonymous = firebaseCredentials.isAnonymous;
        }
    }

    /// <summary>
    /// Returns to the signed-out state. isAnonymous becomes true, and the strings become "" rather
    /// than null.
    /// </summary>
    public void Reset()
    {
        Debug.LogWarning("[FirebaseCredentials] Reset");
        this.authToken = "";
        this.authTokenSet = false;
        this.email = "";
        this.password = "";
        this.moshlingCode = "";
        this.isVerified = false;
        this.userId = "";
        this.isAnonymous = true;
    }

    public void SetLoginDetails(string email, string password)
    {
        Debug.LogWarning("[FirebaseCredentials] SetLoginDetails");
        this.email = email;
        this.password = password;
    }

    public void SetMoshlingCode(string moshlingCode)
    {
        this.moshlingCode = moshlingCode;
    }

    /// <summary>
    /// authTokenSet becomes true even for an empty token, and only Reset or Copy can set it back to
    /// false.
    /// </summary>
    public void SetAuthToken(string authToken)
    {
        Debug.LogWarning("[FirebaseCredentials] SetAuthToken");
        this.authToken = authToken;
        this.authTokenSet = true;
    }

    public void SetUserId(string userId)
    {
        Debug.LogWarning("[FirebaseCredentials] SetUserId");
        this.userId = userId;
    }

    public void SetVerifiedEmail(bool isVerified)
    {
        this.isVerified = isVerified;
    }

    public void SetAnonymous(bool isAnonymous)
    {
        Debug.LogWarning("[FirebaseCredentials] SetAnonymous");
        this.isAnonymous = isAnonymous;
    }
}

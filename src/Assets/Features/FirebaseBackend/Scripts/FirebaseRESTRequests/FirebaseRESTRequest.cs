/*
 * Sends Firebase REST calls one at a time and turns each outcome into the virtual
 * HandleRequestSuccess or HandleRequestFailure. A subclass builds a UnityWebRequest with
 * CreatePOSTRequestWithJSON or GetDatabaseUrl and passes it to the protected PerformRequest, which
 * runs SendRequest as a coroutine on the target. SendRequest keeps the response text for
 * GetRequestResponse, then sorts the result into network error, HTTP error or success. One
 * instance may send several requests in turn, sharing the stored response and the single
 * re-authentication.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Networking;

// Base of the requests made to Firebase over its REST APIs:
// - Auth (https://firebase.google.com/docs/reference/rest/auth/) : POST of a JSON body to <AUTH_API_URL><method>?key=<API_KEY>
// - Realtime Database (https://firebase.google.com/docs/reference/rest/database/) : <DATABASE_URL><path>.json?auth=<idToken>
// The request is sent on the coroutine target; the response ends in HandleRequestSuccess or HandleRequestFailure.
// Failure keys : "off_line" (no answer), "UNAUTHORIZED" (the database refused the token), else the error message Firebase sent (EMAIL_EXISTS, EMAIL_NOT_FOUND, INVALID_PASSWORD...).
public abstract class FirebaseRESTRequest
{
    protected const string DATABASE_URL = "https://save-data.example/";
    /// <summary>
    /// CreatePOSTRequestWithJSON appends the auth method name and "?key=" plus API_KEY to this
    /// prefix.
    /// </summary>
    private const string AUTH_API_URL = "https://firebase-auth.example/identitytoolkit/v3/relyingparty/";
    private const string API_KEY = "YOUR_FIREBASE_API_KEY";

    private readonly MonoBehaviour _coroutineTarget;
    private readonly Action _onSuccess;
    private readonly Action<string> _onFailure;

    private string _requestResponse;
    /// <summary>
    /// Set once and never reset, so an instance re-authenticates at most once over its life, even
    /// across the several requests DeleteSaveBackupsRequest sends.
    /// </summary>
    private bool _hasReAuthenticated;

    protected FirebaseRESTRequest(MonoBehaviour coroutineTarget, Action onSuccess, Action<string> onFailure)
    {
        this._coroutineTarget = coroutineTarget;
        this._onSuccess = onSuccess;
        this._onFailure = onFailure;
    }

    public abstract void PerformRequest();

    /// <summary>
    /// Sends the request. With reAuthenticateIfUnauthorized, a database request refused for its token (401) re-authenticates
    /// the user once and is sent again with the new token.
    /// </summary>
    protected void PerformRequest(UnityWebRequest request, bool reAuthenticateIfUnauthorized)
    {
        // The coroutine belongs to the target MonoBehaviour; if that object is destroyed or
        // deactivated, the coroutine stops and neither callback runs.
        _coroutineTarget.StartCoroutine(SendRequest(request, reAuthenticateIfUnauthorized));
    }

    private IEnumerator SendRequest(UnityWebRequest request, bool reAuthenticateIfUnauthorized)
    {
        yield return request.SendWebRequest();

        // The text is read before any Dispose below, since a disposed request can no longer be
        // read.
        _requestResponse = request.downloadHandler != null ? request.downloadHandler.text : "";

        if (request.isNetworkError)
        {
            Debug.LogWarningFormat("[FirebaseRESTRequest] {0} {1} : {2}", request.method, request.url, request.error);
            request.Dispose();
            HandleRequestFailure("off_line");
        }
        else if (request.isHttpError)
        {
            Debug.LogWarningFormat("[FirebaseRESTRequest] {0} {1} : {2} {3}", request.method, request.url, request.error, _requestResponse);

            // Retries only for a 401 when the caller allowed it, no retry has happened yet and an
            // auth controller exists; otherwise the error goes to GetErrorKey.
            if (request.responseCode == 401 && reAuthenticateIfUnauthorized && !_hasReAuthenticated && FirebaseUtil.AuthController != null)
            {
                _hasReAuthenticated = true;
                // URL, method and body are copied out because the request is disposed before the
                // new one is built.
                string url = request.url;
                string method = request.method;
                byte[] body = request.uploadHandler != null ? request.uploadHandler.data : null;
                request.Dispose();

                FirebaseUtil.AuthController.ReAuthenticateUser(() =>
                {
                    // The resend passes false, so a second 401 fails with "UNAUTHORIZED"; a failed
                    // re-authentication hands its own error to HandleRequestFailure.
                    PerformRequest(CreateRequestWithNewToken(url, method, body), false);
                }, HandleRequestFailure);
            }
            else
            {
                // The key is read before Dispose, as GetErrorKey still needs the response code and
                // error.
                string errorKey = GetErrorKey(request);
                request.Dispose();
                HandleRequestFailure(errorKey);
            }
        }
        else
        {
            request.Dispose();
            HandleRequestSuccess();
        }
    }

    // The same request, carrying the auth token the user was given again
    private static UnityWebRequest CreateRequestWithNewToken(string url, string method, byte[] body)
    {
        // Swaps the value after "auth=" for the current token, keeping anything from the next '&':
        // "p.json?auth=OLD&x=1" becomes "p.json?auth=NEW&x=1". Auth API URLs carry "key=", not
        // "auth=", and keep their URL unchanged.
        int authIndex = url.IndexOf("auth=", StringComparison.Ordinal);
        if (authIndex != -1 && FirebaseUtil.AuthController.credentials != null)
        {
            int authEnd = url.IndexOf('&', authIndex);
            url = url.Substring(0, authIndex) + "auth=" + FirebaseUtil.AuthController.credentials.authToken + (authEnd == -1 ? "" : url.Substring(authEnd));
        }

        // A fresh DownloadHandlerBuffer lets the resent response be read; a null body means no
        // upload handler.
        UnityWebRequest request = new UnityWebRequest(url, method, new DownloadHandlerBuffer(), body != null ? new UploadHandlerRaw(body) : null);
        if (body != null)
        {
            request.SetRequestHeader("Content-Type", "application/json");
        }
        return request;
    }

    private string GetErrorKey(UnityWebRequest request)
    {
        // Any 401 gives "UNAUTHORIZED", whatever the body says.
        if (request.responseCode == 401)
        {
            return "UNAUTHORIZED";
        }

        if (!string.IsNullOrEmpty(_requestResponse))
        {
            JSONNode rootNode = null;
            try
            {
                rootNode = JSON.Parse(_requestResponse);
            }
            catch (Exception)
            {
                Debug.LogWarning("[FirebaseRESTRequest] The error response is not JSON");
            }

            if (rootNode != null && rootNode["error"] != null)
            {
                // Auth API : {"error":{"code":400,"message":"EMAIL_EXISTS",...}} - Database : {"error":"Permission denied"}
                string message = rootNode["error"]["message"] != null ? rootNode["error"]["message"].Value : rootNode["error"].Value;
                // An empty message falls through to the transport's error text.
                if (!string.IsNullOrEmpty(message))
                {
                    return message;
                }
            }
        }

        return request.error;
    }

    protected string GetRequestResponse()
    {
        return _requestResponse;
    }

    /// <summary>
    /// Subclasses that override this must call the base, directly or through a later callback, for
    /// onSuccess to run.
    /// </summary>
    protected virtual void HandleRequestSuccess()
    {
        if (_onSuccess != null)
        {
            _onSuccess();
        }
    }

    protected virtual void HandleRequestFailure(string error)
    {
        Debug.LogWarning("[FirebaseRESTRequest] HandleRequestFailure : " + error);

        if (_onFailure != null)
        {
            _onFailure(error);
        }
    }

    protected MonoBehaviour GetCoroutineTarget()
    {
        return _coroutineTarget;
    }

    protected UnityWebRequest CreatePOSTRequestWithJSON(string apiCallMethod, Dictionary<string, object> APIDic)
    {
        // For "getAccountInfo" the URL is AUTH_API_URL + "getAccountInfo?key=" + API_KEY.
        string url = string.Format("{0}{1}?key={2}", AUTH_API_URL, apiCallMethod, API_KEY);
        return CreateRequestWithJSON(url, "POST", ToJSON(APIDic));
    }

    protected static UnityWebRequest CreateRequestWithJSON(string url, string method, string json)
    {
        UnityWebRequest request = new UnityWebRequest(url, method, new DownloadHandlerBuffer(), new UploadHandlerRaw(Encoding.UTF8.GetBytes(json)));
        request.SetRequestHeader("Content-Type", "application/json");
        return request;
    }

    protected static string GetDatabaseUrl(string path, FirebaseCredentials credentials)
    {
        // Path "registrations/abc" gives DATABASE_URL + "registrations/abc.json?auth=" + the
        // credentials' token.
        return string.Format("{0}{1}.json?auth={2}", DATABASE_URL, path, credentials.authToken);
    }

    /// <summary>
    /// Writes a flat JSON object in the dictionary's enumeration order: null, bool, int, long,
    /// float and double become bare literals (invariant culture, so 1.5 never becomes "1,5"), and
    /// anything else becomes its quoted ToString.
    /// </summary>
    private static string ToJSON(Dictionary<string, object> values)
    {
        StringBuilder json = new StringBuilder("{");
        bool first = true;

        foreach (KeyValuePair<string, object> pair in values)
        {
            if (!first)
            {
                json.Append(',');
            }
            first = false;

            AppendJSONString(json, pair.Key);
            json.Append(':');

            if (pair.Value == null)
            {
                json.Append("null");
            }
            else if (pair.Value is bool)
            {
                json.Append((bool)pair.Value ? "true" : "false");
            }
            else if (pair.Value is int || pair.Value is long || pair.Value is float || pair.Value is double)
            {
                json.Append(Convert.ToString(pair.Value, CultureInfo.InvariantCulture));
            }
            else
            {
                AppendJSONString(json, pair.Value.ToString());
            }
        }

        return json.Append('}').ToString();
    }

    private static void AppendJSONString(StringBuilder json, string value)
    {
        json.Append('"');
        foreach (char c in value)
        {
            switch (c)
            {
                case '"': json.Append("\\\""); break;
                case '\\': json.Append("\\\\"); break;
                case '\n': json.Append("\\n"); break;
                case '\r': json.Append("\\r"); break;
                case '\t': json.Append("\\t"); break;
                default:
                    if (c < ' ')
                    {
                        json.Append("\\u").Append(((int)c).ToString("x4"));
                    }
                    else
                    {
                        json.Append(c);
                    }
                    break;
            }
        }
        json.Append('"');
    }
}

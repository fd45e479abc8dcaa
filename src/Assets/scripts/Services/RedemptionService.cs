/*
 * Talks to the redemption service: one coroutine GETs how many times a code has been redeemed, and
 * another POSTs a redemption. Both build their URLs from UrlValues.REDEMPTION_ENDPOINT with the
 * code appended. Both accept status 200, 201 or 503, and only when the request reports no error.
 * The count callbacks are kept in fields, so a second RequestRedemptionCount before the first
 * finishes replaces them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class RedemptionService : MonoBehaviour
{
    /// <summary>
    /// Formats as "&lt;endpoint&gt;/redemptions/&lt;code&gt;".
    /// </summary>
    private const string REQUEST_REDEMPTIONS_ENPOINT = "{0}/redemptions/{1}";
    private const string REDEEM_ENPOINT = "{0}/moshling/redeem/{1}";

    private List<long> _acceptedResponseCodes;

    private Action<int> _onRedemptionCountObtained;
    private Action _onError;

    public RedemptionService()
    {
        _acceptedResponseCodes = new List<long>() { 200, 201, 503 };
    }

    public void RequestRedemptionCount(string code, Action<int> onComplete, Action onError)
    {
        _onRedemptionCountObtained = onComplete;
        _onError = onError;

        StartCoroutine(RequestRedemptionCountRoutine(code));
    }

    public void RedeemCode(string code)
    {
        StartCoroutine(RedeemCodeRoutine(code));
    }

    private IEnumerator RequestRedemptionCountRoutine(string code)
    {
        UnityWebRequest request = UnityWebRequest.Get(string.Format(REQUEST_REDEMPTIONS_ENPOINT, UrlValues.REDEMPTION_ENDPOINT, code));

        yield return request.SendWebRequest();

        // Both conditions are required: an accepted status that comes with an error message still
        // fails.
        if (_acceptedResponseCodes.Contains(request.responseCode) && string.IsNullOrEmpty(request.error))
        {
            int count = 0;
            // The body must be a bare integer such as "3"; anything else, an empty body included,
            // is reported as an error.
            if (Int32.TryParse(request.downloadHandler.text, out count))
            {
                _onRedemptionCountObtained(count);
            }
            else
            {
                Debug.LogErrorFormat("Error requesting redemptions : {0}, {1}, {2}", request.responseCode, request.error, request.downloadHandler.text);
                _onError();
            }
        }
        else
        {
            Debug.LogErrorFormat("Error requesting redemptions : {0}, {1}", request.responseCode, request.error);
            _onError();
        }
    }

    private IEnumerator RedeemCodeRoutine(string code)
    {
        // Sent with an empty body; a failure is only logged, and there is no callback either way.
        UnityWebRequest request = UnityWebRequest.Post(string.Format(REDEEM_ENPOINT, UrlValues.REDEMPTION_ENDPOINT, code), "");
        GenerateHeaders(request);

        yield return request.SendWebRequest();

        if (!_acceptedResponseCodes.Contains(request.responseCode) || !string.IsNullOrEmpty(request.error))
        {
            Debug.LogErrorFormat("Error redeeming code : {0}, {1}", request.responseCode, request.error);
        }
    }

    private void GenerateHeaders(UnityWebRequest webRequest)
    {
        webRequest.SetRequestHeader("Content-Type", "application/json");
        webRequest.SetRequestHeader("Authorization", CalculateAuth());
    }

    private string CalculateAuth()
    {
        string user = "unity";
        string key = "YOUR_REDEMPTION_API_KEY";
        // Builds an HTTP Basic credential: "user:key" encoded as UTF-8, then Base64, prefixed with
        // "Basic ".
        string auth = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(String.Format("{0}:{1}", user, key)));
        return String.Format("Basic {0}", auth);
    }
}

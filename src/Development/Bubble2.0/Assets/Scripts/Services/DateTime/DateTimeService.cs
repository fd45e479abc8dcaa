/*
 * Fetches the current date and time from UrlValues.DATE_ENDPOINT in a coroutine and passes the
 * parsed value to the success callback, or calls the error callback on failure.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class DateTimeService : MonoBehaviour
{
    private List <long> _acceptedResponseCodes;
    
    private Action<DateTime> _onComplete;
    private Action _onError;

    /// <summary>
    /// Response codes 200, 201 and 503 are accepted; a response also needs an empty error string to
    /// count as success.
    /// </summary>
    public DateTimeService()
    {
        _acceptedResponseCodes = new List<long>();
        _acceptedResponseCodes.Add(200);
        _acceptedResponseCodes.Add(201);
        _acceptedResponseCodes.Add(503);
    }

    public void RequestDateTime(Action<DateTime> onComplete, Action onError)
    {
        _onComplete = onComplete;
        _onError = onError;
        
        StartCoroutine(RequestDateTimeRoutine());
    }

    private IEnumerator RequestDateTimeRoutine()
    {
        var request = UnityWebRequest.Get(UrlValues.DATE_ENDPOINT);

        yield return request.SendWebRequest();

        if (_acceptedResponseCodes.Contains(request.responseCode) && String.IsNullOrEmpty(request.error))
        {
            var datetime = ParseDateTime(request.downloadHandler.text);

            _onComplete(datetime);
        }
        else
        {
            Debug.LogErrorFormat("Error requesting time : {0}, {1}", request.responseCode, request.error);
            _onError();
        }
    }

    /// <summary>
    /// Uses DateTime.TryParse; on failure it substitutes the local device time, which still goes to
    /// the success callback, so DateTimeController marks itself online.
    /// </summary>
    DateTime ParseDateTime(string dateTimeString)
    {
        DateTime datetime;
        
        if (!DateTime.TryParse(dateTimeString, out datetime))
        {
            datetime = DateTime.Now;
        }

        return datetime;
    }
}

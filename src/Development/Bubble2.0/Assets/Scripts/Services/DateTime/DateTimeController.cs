/*
 * Keeps an estimate of server UTC time by storing one server timestamp and the Unity realtime at
 * which it arrived, then adding the elapsed realtime on every read. Refresh asks a DateTimeService
 * for the time. On failure it falls back to the device's UTC clock and marks the controller
 * offline.
 */
using System;
using UnityEngine;

public class DateTimeController
{
    public static DateTime ServerTime
    {
        get
        {
            // E.g. a sync returning 12:00:00 at realtime 100 s reads as 12:01:00 at realtime 160
            // s; before any Refresh the base is the default DateTime.
            return _serverTime.AddSeconds(Time.realtimeSinceStartup - _realtimeServerOffset);
        }
    }

    public static bool IsOnLineTime
    {
        get
        {
            return !_isOffline;
        }
    }

    private static DateTimeService             _service;
    private static float                       _realtimeServerOffset;
    private static DateTime                    _serverTime;
    /// <summary>
    /// Offline until a request succeeds.
    /// </summary>
    private static bool                        _isOffline = true;
    private static Action _onComplete;
    
    /// <summary>
    /// The service object survives scene loads, so a pending request coroutine is not stopped.
    /// </summary>
    static void CreateService()
    {
        GameObject obj = new GameObject("DateTimeRequester");
        GameObject.DontDestroyOnLoad(obj);
        _service = obj.AddComponent<DateTimeService>();
    }

    public static void Refresh(Action onComplete)
    {
        // Only the latest callback is kept, so an earlier Refresh that is still pending will call
        // this one.
        _onComplete = onComplete;
        
        if (_service == null)
        {
            CreateService();
        }

        _service.RequestDateTime(date =>
        {
            _isOffline = false;
            SetTime(date);
        }, () =>
        {
            Debug.LogWarning("[DateTimeController] OffLine Mode");
            _isOffline = true;
            SetTime(DateTime.UtcNow);
        });
    }

    static void SetTime(DateTime date)
    {
        // ToUniversalTime treats Local and Unspecified kinds as local time and leaves a Utc value
        // as is.
        _serverTime = date.ToUniversalTime();
        _realtimeServerOffset = Time.realtimeSinceStartup;

        Debug.LogFormat("<color=cyan>Returned time is {0}.  Offset is {1}</color>", _serverTime, _realtimeServerOffset);

        if (_onComplete != null)
        {
            _onComplete();
        }
    }
}

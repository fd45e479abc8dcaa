/*
 * Keeps a static registry of local notifications keyed by integer ID and persists which are
 * pending and which have been seen as comma-joined ID strings. Initialize must run first. It
 * stores the definitions, creates an Android dispatcher, loads persisted state, and prunes pending
 * entries that were seen or whose delay has already elapsed since the last launch. Scheduling
 * marks an ID pending, persists it and hands it to the dispatcher. IDs are stored as strings, so
 * lookups compare against id.ToString().
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class NotificationManager
{
    private static List<NotificationDetails> _notificationsList;
    
    /// <summary>
    /// IDs handed to the dispatcher and not yet known to be seen; an ID here cannot be scheduled
    /// again.
    /// </summary>
    private static List<string> _pendingNotifications = new List<string>();
    /// <summary>
    /// IDs of non-repeatable notifications already shown; these are never scheduled again.
    /// </summary>
    private static List<string> _seenNotifications = new List<string>();
    private static INotificationDispatcher _notificationDispatcher;

    /// <summary>
    /// Base time for delays: a notification is treated as fired once this time plus its
    /// delayInSeconds has passed. Falls back to now if the stored value does not parse.
    /// </summary>
    private static DateTime _lastLaunched;
    private static bool _seenRegistrationOptIn;
    public static bool hasSeenNotificationOptIn => _seenRegistrationOptIn;

    public static void Initialize(List<NotificationDetails> notifications)
    {
        _notificationsList = notifications;
        _notificationDispatcher = new AndroidNotificationDispatcher(Application.productName);

        ParseUserPersistedData();
        ProcessPendingNotifications();
    }

    /// <summary>
    /// Asks the dispatcher for permission once; the persisted flag stops later sessions from asking
    /// again.
    /// </summary>
    public static void RegisterForNotifications()
    {
        if(!_seenRegistrationOptIn && _notificationDispatcher != null)
        {
            _notificationDispatcher.RegisterForNotifications();
            _seenRegistrationOptIn = true;
            PersistanceSystem.PersistData(PersistanceKey.SEEN_NOTIFICATION_REGISTRATION, "true");
        }
    }
    
    /// <summary>
    /// Refreshes each STARTUP notification's message keys with the moshling name before scheduling
    /// it.
    /// </summary>
    public static void ScheduleStartupNotifications(string moshlingName)
    {
        for (int i = 0; i < _notificationsList.Count; i++)
        {
            if (_notificationsList[i].triggerType == NotificationTriggerType.STARTUP)
            {
                _notificationsList[i].UpdateMessageKeys(moshlingName);
                ScheduleLocalNotification(_notificationsList[i].id);
            }
        }
    }
    
    /// <summary>
    /// Does nothing for an unknown ID, for one refused by CanTriggerNotification, or before
    /// Initialize has created a dispatcher.
    /// </summary>
    public static void ScheduleLocalNotification(int notificationID)
    {
        NotificationDetails notificationDetails = FindNotificationByID(notificationID);

        if(notificationDetails != null && CanTriggerNotification(notificationDetails))
        {
            if(_notificationDispatcher != null)
            {
                _pendingNotifications.Add(notificationDetails.id.ToString());
                PersistanceSystem.PersistData(PersistanceKey.PENDING_NOTIFICATIONS, _pendingNotifications.ToArray(), ",");
                _notificationDispatcher.ScheduleNotification(notificationDetails); 
                Debug.LogWarningFormat("Scheduling local notification: {0}", notificationID);
            }
        }
    }

    private static NotificationDetails FindNotificationByID(int notificationID)
    {
        for (int i = 0; i < _notificationsList.Count; i++)
        {
            if (_notificationsList[i].id == notificationID)
            {
                return _notificationsList[i];
            }
        }

        return null;
    }

    public static void CancelUnseenNotification(int notificationID)
    {
        if (_notificationDispatcher != null)
        {
            RemovePendingNotification(FindNotificationByID(notificationID));
        }
    }
    
    public static void CancelStartupNotifications()
    {
        if (_notificationDispatcher != null)
        {
            foreach (NotificationDetails notification in _notificationsList)
            {
                if (notification.triggerType == NotificationTriggerType.STARTUP)
                {
                    RemovePendingNotification(notification);
                }
            }
        }
    }
    
    /// <summary>
    /// Cancels with the dispatcher only if the ID is pending and its fire time is still ahead; for
    /// example, launched at 10:00 with a 3600-second delay, a call at 10:30 cancels. The ID is
    /// removed from pending and persisted either way.
    /// </summary>
    private static void RemovePendingNotification(NotificationDetails notification)
    {
        string notificationID = notification.id.ToString();
        if (_pendingNotifications.Contains(notificationID) &&
            _lastLaunched.AddSeconds(notification.delayInSeconds) > DateTime.Now)
        {
            _notificationDispatcher.CancelNotification(notification);
        }
        _pendingNotifications.Remove(notificationID);
        PersistanceSystem.PersistData(PersistanceKey.PENDING_NOTIFICATIONS, _pendingNotifications.ToArray(), ",");
    }

    /// <summary>
    /// RemoveEmptyEntries makes an empty stored list produce an empty list instead of one blank ID.
    /// </summary>
    private static void ParseUserPersistedData()
    {
        _seenNotifications = new List<string>(PersistanceSystem.GetValueFor(PersistanceKey.NOTIFICATIONS_VIEWED)
                                                  .Split(new []{','}, StringSplitOptions.RemoveEmptyEntries));
        if (!DateTime.TryParse(PersistanceSystem.GetValueFor(PersistanceKey.LAST_LAUNCHED), out _lastLaunched))
            _lastLaunched = DateTime.Now;
        _pendingNotifications = new List<string>(PersistanceSystem.GetValueFor(PersistanceKey.PENDING_NOTIFICATIONS)
                                                     .Split(new []{','}, StringSplitOptions.RemoveEmptyEntries));
        _seenRegistrationOptIn = bool.Parse(PersistanceSystem.GetValueFor(PersistanceKey.SEEN_NOTIFICATION_REGISTRATION));
    }

    /// <summary>
    /// Allowed only when not pending and either repeatable or never seen; for example, a repeatable
    /// ID that is seen and not pending is allowed.
    /// </summary>
    private static bool CanTriggerNotification(NotificationDetails notification)
    {
        bool isPendingNotification = _pendingNotifications.Contains(notification.id.ToString());
        bool isRepeatable = notification.isRepeatable;
        bool isSeenNotification = _seenNotifications.Contains(notification.id.ToString());
        return !isPendingNotification && (isRepeatable || !isSeenNotification);
    }
    
    /// <summary>
    /// Walks backwards so RemoveAt does not shift unvisited entries. Seen or unknown IDs leave
    /// pending, and only non-repeatable ones are recorded as seen.
    /// </summary>
    private static void ProcessPendingNotifications()
    {
        for (int i = _pendingNotifications.Count - 1; i >= 0; i--)
        {
            NotificationDetails notification = FindNotificationByID(int.Parse(_pendingNotifications[i]));
            if (notification == null || HasSeenNotification(notification))
            {
                if (notification != null && !notification.isRepeatable)
                {
                    _seenNotifications.Add(notification.id.ToString());
                    PersistanceSystem.PersistData(PersistanceKey.NOTIFICATIONS_VIEWED, _seenNotifications.ToArray(), ",");
                }
                _pendingNotifications.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Counts as seen if already recorded, or if its fire time (last launch plus delay) is in the
    /// past.
    /// </summary>
    private static bool HasSeenNotification(NotificationDetails notification)
    {
        bool hasSeen = _seenNotifications.Contains(notification.id.ToString());
        if (_lastLaunched.AddSeconds(notification.delayInSeconds) < DateTime.Now || hasSeen)
        {
            hasSeen = true;
        }
        return hasSeen;
    }
}

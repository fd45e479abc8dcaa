// Stands in for the "Simple Android Notifications" plugin's NotificationManager (namespace Assets.SimpleAndroidNotifications),
// which hands local notifications to Android's alarm/notification service. Here nothing is sent anywhere: what is
// scheduled and cancelled is recorded in public static lists. The plugin's NotificationIcon enum ships with the game
// (src/Blueprints/SimpleAndroidNotifications), which this assembly cannot see, so the icon is taken as a System.Enum.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.SimpleAndroidNotifications
{
    public class ScheduledNotification
    {
        public int id;
        public TimeSpan delay;
        public DateTime fireTime;
        public string title;
        public string message;
        public Color smallIconColor;
        public string smallIcon;
        public bool silent;
    }

    public static class NotificationManager
    {
        /// <summary>The notifications waiting on the device, by the order they were sent (a send with a known id replaces it).</summary>
        public static readonly List<ScheduledNotification> Scheduled = new List<ScheduledNotification>();

        /// <summary>The ids of every Cancel call, in order.</summary>
        public static readonly List<int> Cancelled = new List<int>();

        public static void SendWithAppIconAndId(int id, TimeSpan delay, string title, string message, Color smallIconColor,
            Enum smallIcon = null, bool silent = false)
        {
            Scheduled.RemoveAll(n => n.id == id);
            Scheduled.Add(new ScheduledNotification
            {
                id = id,
                delay = delay,
                fireTime = DateTime.Now + delay,
                title = title,
                message = message,
                smallIconColor = smallIconColor,
                smallIcon = smallIcon == null ? "Bell" : smallIcon.ToString(),
                silent = silent
            });
        }

        public static void Cancel(int id)
        {
            Cancelled.Add(id);
            Scheduled.RemoveAll(n => n.id == id);
        }
    }
}

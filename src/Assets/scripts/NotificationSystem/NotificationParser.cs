/*
 * Builds NotificationDetails from a JSON object's "notifications" array, reading each entry's id,
 * delayInSeconds, messageKey, triggerType and isRepeatable.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class NotificationParser : MonoBehaviour
{
    public static List<NotificationDetails> Parse(string rawNotificationJson)
    {
        List<NotificationDetails> notifications = new List<NotificationDetails>();
        
        SimpleJSON.JSONArray notificationJson = SimpleJSON.JSON.Parse(rawNotificationJson)["notifications"].AsArray;
        foreach (SimpleJSON.JSONClass notification in notificationJson)
        {
            int id = notification["id"].AsInt;
            int delay = notification["delayInSeconds"].AsInt;
            // The triggerType text must exactly match a NotificationTriggerType member name;
            // Enum.Parse throws otherwise.
            NotificationTriggerType type = (NotificationTriggerType)Enum.Parse(typeof(NotificationTriggerType), notification["triggerType"].Value);
            bool repeatable = notification["isRepeatable"].AsBool;
            notifications.Add(new NotificationDetails(id, delay, notification["messageKey"].Value, type, repeatable));
        }

        return notifications;
    }
}

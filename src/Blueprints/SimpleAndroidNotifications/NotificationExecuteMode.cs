/*
 * Sets how precisely an Android notification is scheduled, down to exact timing while the device
 * is idle.
 */
using UnityEngine;

namespace Assets.SimpleAndroidNotifications
{
    public enum NotificationExecuteMode
    {
        Inexact,
        Exact,
        ExactAndAllowWhileIdle
    }
}

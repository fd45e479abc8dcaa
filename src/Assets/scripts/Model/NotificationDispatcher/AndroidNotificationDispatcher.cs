/*
 * Android dispatcher: scheduling hands a notification's id, delay, message and the app name as
 * title to the SimpleAndroidNotifications plugin with a fixed accent colour, and cancelling passes
 * the same id back, so each pending notification needs its own id. Registration does nothing here.
 */
using UnityEngine;

public class AndroidNotificationDispatcher : INotificationDispatcher
{
    private string _appName;
    private Color32 _notificationColor = new Color32(68, 153, 68, 255);

    public AndroidNotificationDispatcher(string appName)
    {
        _appName = appName;
    }

    public void RegisterForNotifications()
    {

    }

    public void ScheduleNotification(NotificationDetails notification)
    {
        Assets.SimpleAndroidNotifications.NotificationManager.SendWithAppIconAndId(
            notification.id, 
            System.TimeSpan.FromSeconds(notification.delayInSeconds), 
            _appName, 
            notification.message, 
            _notificationColor,
            Assets.SimpleAndroidNotifications.NotificationIcon.Message,
            false);
    }

    public void CancelNotification(NotificationDetails notification)
    {
        Assets.SimpleAndroidNotifications.NotificationManager.Cancel(notification.id);
    }
}

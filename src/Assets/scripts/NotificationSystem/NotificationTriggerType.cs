/// <summary>
/// When a notification from the "notifications" config is scheduled; parsed by name from its "triggerType".
/// STARTUP notifications are scheduled each time the game starts (NotificationManager.ScheduleStartupNotifications).
/// </summary>
public enum NotificationTriggerType
{
    STARTUP
}

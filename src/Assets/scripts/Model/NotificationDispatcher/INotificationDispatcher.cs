/// <summary>
/// Hands the game's local notifications to the device's notification service
/// (AndroidNotificationDispatcher, IosNotificationDispatcher).
/// </summary>
public interface INotificationDispatcher
{
    void RegisterForNotifications();

    void ScheduleNotification(NotificationDetails notification);

    void CancelNotification(NotificationDetails notification);
}

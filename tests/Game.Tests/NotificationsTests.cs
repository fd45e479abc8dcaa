/*
 * Tests that notifications are scheduled on the device, kept out of duplicates, cancelled, and
 * carried across restarts. The Device alias exposes Scheduled and Cancelled lists that record what
 * reached the device. Each test boots the game, drives NotificationManager, then checks those
 * lists and the persisted keys. Restarts simulate elapsed days by rewriting the last launch time
 * before booting again.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Device = Assets.SimpleAndroidNotifications.NotificationManager;

public class NotificationsTests
{
    /// <summary>
    /// xUnit builds a new instance per test, so this runs before every test; the device lists are
    /// reached through the type and would otherwise carry entries from earlier tests.
    /// </summary>
    public NotificationsTests()
    {
        GameHost.FreshStart();
        Device.Scheduled.Clear();
        Device.Cancelled.Clear();
    }

    /// <summary>A later start of the app: GameController kept the last launch time; the bootstrap parses the
    /// notifications anew (NotificationComponent).</summary>
    private static void RestartLaunchedDaysAgo(double days)
    {
        // Backdating the launch lets the next bootstrap treat that many days as passed, which
        // decides which delays have fired.
        PersistanceSystem.PersistData(PersistanceKey.LAST_LAUNCHED, DateTime.Now.AddDays(-days).ToString());
        GameHost.Restart();
        GameHost.BootstrapBehindTheLicence();
    }

    [Fact]
    public void NotificationsParsedAtBootstrapAreScheduledOnTheDeviceWithTheirDelaysOnceThePlayerOptedIn()
    {
        GameHost.BootstrapBehindTheLicence();
        // The opt-in flag starts false, so everything below depends on registering first.
        Assert.False(NotificationManager.hasSeenNotificationOptIn);

        NotificationManager.RegisterForNotifications();
        NotificationManager.ScheduleStartupNotifications("Furi");

        // Ids and delays pair by index: id 1 after one day, id 2 after three days.
        Assert.Equal(new[] { 1, 2 }, Device.Scheduled.Select(n => n.id));
        Assert.Equal(new[] { TimeSpan.FromDays(1), TimeSpan.FromDays(3) }, Device.Scheduled.Select(n => n.delay));
        Assert.All(Device.Scheduled, n => Assert.Equal(Application.productName, n.title));
        Assert.Contains(Device.Scheduled[1].message, new[] { "Furi misses you!", "Furi wants to play!", "Furi is hungry!" });
        // Pending ids are persisted comma-separated in scheduling order.
        Assert.Equal("1,2", PersistanceSystem.GetValueFor(PersistanceKey.PENDING_NOTIFICATIONS));
        Assert.Equal("true", PersistanceSystem.GetValueFor(PersistanceKey.SEEN_NOTIFICATION_REGISTRATION));
    }

    [Fact]
    public void APendingNotificationIsNotScheduledTwiceAndCancellingItReachesTheDevice()
    {
        GameHost.BootstrapBehindTheLicence();

        NotificationManager.ScheduleLocalNotification(1);
        NotificationManager.ScheduleLocalNotification(1);
        NotificationManager.ScheduleLocalNotification(7);
        // The repeat of id 1 and the call for id 7 add nothing to the device.
        Assert.Single(Device.Scheduled);

        NotificationManager.CancelUnseenNotification(1);
        Assert.Equal(new[] { 1 }, Device.Cancelled);
        Assert.Empty(Device.Scheduled);
        // Cancelling the only pending id leaves an empty string, not a missing key.
        Assert.Equal("", PersistanceSystem.GetValueFor(PersistanceKey.PENDING_NOTIFICATIONS));
    }

    [Fact]
    public void AtTheNextStartFiredNotificationsLeaveThePendingListAndOnlyRepeatableOnesAreScheduledAgain()
    {
        GameHost.BootstrapBehindTheLicence();
        NotificationManager.RegisterForNotifications();
        NotificationManager.ScheduleStartupNotifications("Furi");

        // two days on: the one-day notification has fired, the three-day one still waits on the device
        RestartLaunchedDaysAgo(2);
        Assert.True(NotificationManager.hasSeenNotificationOptIn);
        // Clearing here means only this startup's scheduling is checked.
        Device.Scheduled.Clear();
        NotificationManager.ScheduleStartupNotifications("Furi");
        Assert.Equal(new[] { 1 }, Device.Scheduled.Select(n => n.id));
        // Id 2 is still pending and stays first; the rescheduled id 1 is appended after it.
        Assert.Equal("2,1", PersistanceSystem.GetValueFor(PersistanceKey.PENDING_NOTIFICATIONS));

        // four days on: both fired; the one-off is seen and never scheduled again, the repeatable one is
        RestartLaunchedDaysAgo(4);
        Assert.Equal("2", PersistanceSystem.GetValueFor(PersistanceKey.NOTIFICATIONS_VIEWED));
        Device.Scheduled.Clear();
        NotificationManager.ScheduleStartupNotifications("Furi");
        Assert.Equal(new[] { 1 }, Device.Scheduled.Select(n => n.id));
        // Id 2 has been viewed, so only id 1 is pending.
        Assert.Equal("1", PersistanceSystem.GetValueFor(PersistanceKey.PENDING_NOTIFICATIONS));
    }
}

public class IosNotificationDispatcher : INotificationDispatcher
{
    public void RegisterForNotifications()
    {
       
    }

    public void ScheduleNotification(NotificationDetails notification)
    {
        
    }

    public void CancelNotification(NotificationDetails notification)
    {
        
    }

    //If only one word in the message is changed to refer to the same previous day, we will consider it duplicate (yesterday, Monday, etc.)
    private bool DoMessagesMatch(string message1, string message2)
    {
        // Words are split on single spaces only. Example: "see you Monday" against "see you
        // Tuesday" gives 2 matches, which meets 3 - 1, so they count as matching. Messages with
        // different word counts never match, and any two one-word messages always match.
        string[] message1Split = message1.Split(' ');
        string[] message2Split = message2.Split(' ');

        int matchCount = 0;
        if (message1Split.Length == message2Split.Length)
        {
            for (int i = 0; i < message1Split.Length; i++)
            {
                if (message1Split[i] == message2Split[i])
                {
                    matchCount++;
                }
            }
            return matchCount >= message1Split.Length - 1;
        }
        return false;
    }
}

/*
 * Holds one notification's id, delay, trigger type and repeat flag, plus three localized variants
 * of its message read from messageKey_0, _1 and _2. A variant is picked at random on construction.
 * UpdateMessageKeys picks a new random variant and fills its format placeholders with the given
 * values.
 */
using System.Collections.Generic;
using UnityEngine;

public class NotificationDetails
{
    public readonly int id;
    public readonly int delayInSeconds;
    public readonly NotificationTriggerType triggerType;
    public readonly bool isRepeatable;

    private string _message;
    public string message { get { return _message; } }
    private List<string> _messageList = new List<string>();

    private const int MESSAGE_VARIATIONS_AMOUNT = 3;

    public NotificationDetails(int id, int delayInSeconds, string messageKey, 
        NotificationTriggerType triggerType, bool isRepeatable)
    {
        this.id = id;
        this.delayInSeconds = delayInSeconds;
        this.triggerType = triggerType;
        this.isRepeatable = isRepeatable;

        for (int count = 0; count < MESSAGE_VARIATIONS_AMOUNT; count++)
        {
            _messageList.Add(LocalizationManager.GetText(messageKey + "_" + count));
        }
        _message = GetRandomMessage();
    }

    private string GetRandomMessage()
    {
        // UnityEngine.Random's int Range excludes the max, so this gives index 0, 1 or 2.
        return _messageList[Random.Range(0, _messageList.Count)];
    }

    public void UpdateMessageKeys(params object[] keys)
    {
        _message = string.Format(GetRandomMessage(), keys);
    }
}

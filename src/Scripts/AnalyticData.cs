/*
 * Holds one analytics record of description, sub key, extra data and a timestamp, and converts it
 * to and from a single string joined by '~'. Serialize writes the fields in that order with the
 * timestamp last, and Deserialize reads them back by position into the constructor that takes an
 * explicit timestamp.
 */
using System;
using UnityEngine;

public class AnalyticData
{
    private const char separator = '~';
    public readonly string eventDescription;
    public readonly string subKey;
    public readonly string extraData;
    public readonly string timeStamp;

    public AnalyticData(string eventDescription, string subKey = "", string extraData = "")
    {
        this.eventDescription = eventDescription;
        this.subKey = subKey;
        this.extraData = extraData;
        // Local time formatted as month/day/year with a 12-hour clock.
        this.timeStamp = System.DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss");
    }

    public AnalyticData(string timeStamp, string eventDescription, string subKey = "", string extraData = "")
    {
        this.eventDescription = eventDescription;
        this.subKey = subKey;
        this.extraData = extraData;
        this.timeStamp = timeStamp;
    }

    public string Serialize()
    {
        return String.Format("{1}{0}{2}{0}{3}{0}{4}", AnalyticData.separator, this.eventDescription, this.subKey, this.extraData, this.timeStamp);
    }

    public static AnalyticData Deserialize(string rawData)
    {
        if (!String.IsNullOrEmpty(rawData)) {
            // Fields are found by position, so a '~' inside any field shifts the rest, and a
            // string with fewer than three separators throws IndexOutOfRangeException.
            string[] array = rawData.Split(AnalyticData.separator);
            return new AnalyticData(array[3], array[0], array[1], array[2]);
        }

        return null;
    }
}

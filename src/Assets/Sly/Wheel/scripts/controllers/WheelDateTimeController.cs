using System;
using UnityEngine;

/// <summary>
/// The daily wheel's calendar, kept in the save by server date:
/// DAILY_WHEEL_DATE is the time from which the next daily spin is allowed (midnight after the last spin's day),
/// DAILY_WHEEL_DAY is the day of the consecutive days run the last spin was made on (-1 before the first spin).
/// </summary>
public class WheelDateTimeController
{
    public static bool IsTimeToShowWheel()
    {
        return DateTimeController.ServerTime >= GetNextSpinDate();
    }

    public static DateTime GetNextSpinDate()
    {
        return DateTime.Parse(PersistanceSystem.GetValueFor(PersistanceKey.DAILY_WHEEL_DATE));
    }

    public static int GetLastSpinDay()
    {
        return int.Parse(PersistanceSystem.GetValueFor(PersistanceKey.DAILY_WHEEL_DAY));
    }

    /// <summary>
    /// The day of the consecutive days run that a spin made now counts for: the day after the last one when the last
    /// spin was made the day before, back to the first day when a day was missed or, if the wheel says so, after the
    /// last day of the run. When today's spin is already made, today's day.
    /// </summary>
    public static int GetCurrentDay(int maxConsecutiveDays, bool resetAfterMaxConsecutiveDays)
    {
        int lastDay = GetLastSpinDay();

        if (!IsTimeToShowWheel())
        {
            return Mathf.Clamp(lastDay, 0, maxConsecutiveDays - 1);
        }

        bool spunTheDayBefore = lastDay >= 0 && DateTimeController.ServerTime < GetNextSpinDate().AddDays(1);
        if (!spunTheDayBefore)
        {
            return 0;
        }

        int day = lastDay + 1;
        if (day >= maxConsecutiveDays)
        {
            day = resetAfterMaxConsecutiveDays ? 0 : maxConsecutiveDays - 1;
        }
        return day;
    }

    public static void SetDailySpinDone(int day)
    {
        PersistanceSystem.PersistData(PersistanceKey.DAILY_WHEEL_DAY, day.ToString());
        PersistanceSystem.PersistData(PersistanceKey.DAILY_WHEEL_DATE, DateTimeController.ServerTime.Date.AddDays(1).ToString());
    }

    public static void ResetDailyWheelTimer()
    {
        PersistanceSystem.PersistData(PersistanceKey.DAILY_WHEEL_DAY, "-1");
        PersistanceSystem.PersistData(PersistanceKey.DAILY_WHEEL_DATE, DateTimeController.ServerTime.ToString());
    }
}

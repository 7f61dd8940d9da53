/*
 * Converts between local DateTime values and Unix seconds, and formats durations as text for
 * timers and rewards. Conversions go through UTC, so results do not depend on the device's time
 * zone.
 */
using System;
using UnityEngine;

internal class TimeUtil
{
    public enum TimeZoneType
    {
        Morning = 1,
        Evening,
        Night,
    }

    public static TimeZoneType GetTimeZone()
    {
        // Hours 4–11 give Morning, 12–19 Evening, and 20–3 Night; these ranges cover every hour,
        // so the final return is never reached.
        if (DateTime.Now.Hour >= 4 &&
            DateTime.Now.Hour < 12)
        {
            return TimeZoneType.Morning;
        }
        else if (DateTime.Now.Hour >= 12 &&
                 DateTime.Now.Hour < 20)
        {
            return TimeZoneType.Evening;
        }
        else if (DateTime.Now.Hour >= 20 ||
                 DateTime.Now.Hour < 4)
        {
            return TimeZoneType.Night;
        }
        return TimeZoneType.Morning;
    }

    public static long GetUnixTimeNow()
    {
        var dt = DateTime.Now;
        return GetUnixTime(dt);
    }

    public static long GetUnixTimeToday()
    {
        var dt = DateTime.Today;
        return GetUnixTime(dt);
    }

    private static long GetUnixTime(DateTime targetTime)
    {
        // Converted to UTC first so that local midnight maps to the correct instant; the cast
        // drops fractional seconds.
        targetTime = targetTime.ToUniversalTime();
        var unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, 0);
        return (long)(targetTime - unixEpoch).TotalSeconds;
    }

    public static DateTime UnixTimeToDateTime(long unix_time)
    {
        // ToLocalTime treats the Unspecified-kind epoch as UTC, so the result is in local time.
        return new System.DateTime(1970, 1, 1, 0, 0, 0, 0).AddSeconds(unix_time).ToLocalTime();
    }

    public static string GetRemainTime(long unix_time)
    {
        // A deadline that has already passed shows as zeros instead of a negative time.
        if (unix_time < GetUnixTimeNow())
        {
            return "00 : 00 : 00";
        }

        var time = unix_time - GetUnixTimeNow();
        return GetProgressTime(time);
    }

    public static string GetGodRewardTime(long unix_time)
    {
        // Takes a duration in seconds and rounds up to the largest fitting unit: 90 gives 2
        // minutes, 3601 gives 2 hours, 86400 gives 1 day; negative values fall into the seconds
        // branch.
        if (unix_time < 60)
        {
            return unix_time + "秒";
        }
        else if (60 <= unix_time &&
                 unix_time < 60 * 60)
        {
            int a = (int)Mathf.Ceil(unix_time / 60f);
            return a + "分";
        }
        else if (60 * 60 <= unix_time &&
                 unix_time < 60 * 60 * 24)
        {
            int a = (int)Mathf.Ceil(unix_time / (60f * 60f));
            return a + "時間";
        }

        int b = (int)Mathf.Ceil(unix_time / (60f * 60f * 24f));
        return b + "日";
    }

    public static string GetProgressTime(long unix_time)
    {
        const int HOUR = 60 * 60;
        const int MINUTE = 60;
        // long division already floors non-negative values; for example 3725 gives hour 1, minute
        // 2, second 5, shown as "01 : 02 : 05".
        int hour = Mathf.FloorToInt(unix_time / HOUR);
        int minute = Mathf.FloorToInt((unix_time - (hour * HOUR)) / MINUTE);
        long second = (unix_time - (hour * HOUR) - (minute * MINUTE));

        string hour_str = hour.ToString();
        // Only single digits are padded, so 100 hours or more prints every digit.
        if (hour_str.Length == 1) hour_str = "0" + hour_str;
        string minute_str = minute.ToString();
        if (minute_str.Length == 1) minute_str = "0" + minute_str;
        string second_str = second.ToString();
        if (second_str.Length == 1) second_str = "0" + second_str;

        return hour_str + " : " + minute_str + " : " + second_str;
    }

    /// <summary>
    /// 任意のUnix時間が今日かどうか
    /// </summary>
    public static bool IsSameDay(long unix_time)
    {
        // Compares calendar dates in local time, so any instant from local midnight onward counts
        // as today.
        DateTime target_time = UnixTimeToDateTime(unix_time);
        DateTime today_time = DateTime.Now;
        if (target_time.Year != today_time.Year) return false;
        if (target_time.Month != today_time.Month) return false;
        if (target_time.Day != today_time.Day) return false;
        return true;
    }
}

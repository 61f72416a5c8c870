/* 시간계산 등등 시간관련 유틸 클래스. 
 */

#region Using

using System;
using UnityEngine;

#endregion

namespace ElneFen.Data
{
    public static class TimeUtility
    {
        public static DateTime unixTimestampMinTime  = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        public static DateTime unixTimestampMaxTime  = new DateTime(2038, 1, 19, 3, 14, 00, DateTimeKind.Utc);

        /// <summary>
        /// Uses raw ticks and ignores Kind, so pass a UTC time. Division truncates toward zero.
        /// </summary>
        public static long GetUnixTimestamp(DateTime date)
        {
            var minTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            var unixTime = date.Ticks - minTime.Ticks;
            var timestamp = unixTime / 10000000;   // Ticks는 100ns이고, 10,000,000 Ticks는 1s이므로.

            return timestamp;
        }

        public static System.DateTime GetTimeFromTimestamp(long timestamp)
        {
            return new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc).AddSeconds(timestamp);
        }

        /// <summary>
        /// Latest resetHour at or before referenceTime. For example, 03:00 with resetHour 5 gives
        /// 05:00 the day before. resetHour must be 0–23.
        /// </summary>
        public static DateTime CalculateLastHourResetTime(DateTime referenceTime, int resetHour)
        {
            DateTime resetTime = new DateTime(referenceTime.Year, referenceTime.Month, referenceTime.Day, resetHour, 0, 0, DateTimeKind.Utc);

            if (resetTime > referenceTime)
                resetTime = resetTime.AddDays(-1);

            return resetTime;
        }

        /// <summary>
        /// A positive resetDay must exist in the reference month. If resetDay is negative, -1 in a
        /// 30-day month gives the 30th and -2 gives the 29th. Stepping back uses AddMonths, which
        /// clamps a positive resetDay to the shorter month; a negative one counts from that month's end.
        /// </summary>
        public static DateTime CalculateLastMonthDayResetTime(DateTime referenceTime, int resetDay, int resetHourInDay = 0)
        {
            DateTime resetTime;
            if(resetDay > 0)
            {
                resetTime = new DateTime(referenceTime.Year, referenceTime.Month, resetDay, resetHourInDay, 0, 0, DateTimeKind.Utc);
            }
            else
            {
                // resetDay = -1이면 해당 월의 마지막 날을 의미함.
                // resetDay = -2이면 해당 월의 마지막 날의 하루전, resetDay = -10이면 해당 월의 마지막 날의 9일 전 을 의미함.
                int lastDay = -resetDay - 1;
                resetTime = new DateTime(referenceTime.Year, referenceTime.Month, DateTime.DaysInMonth(referenceTime.Year, referenceTime.Month) - lastDay, resetHourInDay, 0, 0, DateTimeKind.Utc);
            }

            if (resetTime > referenceTime)
            {
                resetTime = resetTime.AddMonths(-1);
                if (resetDay <= 0)
                    resetTime = new DateTime(resetTime.Year, resetTime.Month, DateTime.DaysInMonth(resetTime.Year, resetTime.Month) + resetDay + 1, resetHourInDay, 0, 0, DateTimeKind.Utc);
            }

            return resetTime;
        }

        /// <summary>
        /// Needs at least 12 characters. Seconds are always 0.
        /// </summary>
        public static DateTime GetDateTimeByTimeString(string dateTimeString)
        {
            int year = int.Parse(dateTimeString.Substring(0, 4));
            int month = int.Parse(dateTimeString.Substring(4, 2));
            int day = int.Parse(dateTimeString.Substring(6, 2));
            int hour = int.Parse(dateTimeString.Substring(8, 2));
            int min = int.Parse(dateTimeString.Substring(10, 2));

            return new DateTime(year, month, day, hour, min, 0);
        }

        /// <summary>
        /// For example, "011230" gives 1 day, 12 hours and 30 minutes.
        /// </summary>
        public static TimeSpan GetTimeSpanByTimeString(string dateTimeString)
        {
            int day = int.Parse(dateTimeString.Substring(0, 2));
            int hour = int.Parse(dateTimeString.Substring(2, 2));
            int min = int.Parse(dateTimeString.Substring(4, 2));

            return new TimeSpan(day, hour, min, 0);
        }

        //DateTime LastCheck를 해야할 시간단위(초)로 나눠서 몇번 해야하는지 
        public static int CalculateRefreshTimes(DateTime lastCheck, long resetTimestamp)
        {
            // 타임스탬프의 차
            var timestampDifference = GetUnixTimestamp(DateTime.UtcNow) - GetUnixTimestamp(lastCheck);
            // 리셋 주기로 몇번 가능한지 계산
            var times = (int)(timestampDifference / resetTimestamp);

            // resetTimestamp must be nonzero. Partial periods are dropped: 250 seconds with a
            // 100-second period gives 2.
            return times;
        }
    }
}

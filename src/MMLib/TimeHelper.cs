/*
 * Converts between DateTime values and Unix-style second counts. The epoch is 1 January 1970
 * passed through the current time zone's ToLocalTime, so local DateTimes map to seconds since that
 * epoch.
 */
using System;
using UnityEngine;

namespace MMLib
{
    public class TimeHelper
    {
        /// <summary>
        /// 本地時間(Unix)
        /// </summary>
        public static long LocalUnixTime { get { return DateTimeToUnixTimeStamp(DateTime.Now); } }

        /// <summary>  
        /// 時間戳轉為DateTime時間格式  
        /// </summary>  
        /// <param name="timeStamp"></param>  
        /// <returns></returns>  
        public static DateTime TimeStampToDateTime(string timeStamp)
        {
            DateTime dtStart = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            long lTime;
            // Appending seven zeros turns whole seconds into ticks, since one second is 10,000,000
            // ticks; "60" becomes 600000000 ticks, or 60 seconds. If parsing fails, the string is
            // logged and lTime stays 0, so the epoch itself is returned.
            var isOK = long.TryParse(timeStamp + "0000000", out lTime);
            if (!isOK)
                UnityEngine.Debug.LogError(timeStamp);
            
            TimeSpan toNow = new TimeSpan(lTime);
            return dtStart.Add(toNow);
        }

        /// <summary>  
        /// 把一個DateTime時間格式的時間轉換為字符串格式的時間  
        /// </summary>  
        /// <param name="theDateTime"></param>  
        /// <returns></returns>  
        public static string DateTimeToTimeStamp(DateTime theDateTime)
        {
            DateTime dtStart = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            return ((long)(theDateTime - dtStart).TotalSeconds).ToString();
        }

        /// <summary>
        /// 把一個DateTime時間格式的時間轉換為UnixTime
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public static long DateTimeToUnixTimeStamp(DateTime time)
        {
            var timeStart = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1, 0, 0, 0, 0));
            // Ticks are 100 ns each, so dividing by 10,000,000 gives whole seconds; integer
            // division drops any fraction.
            var unixTime = (time.Ticks - timeStart.Ticks) / 10000000;
            return unixTime;
        }

        /// <summary>
        /// 把一個Unix轉換為DateTime時間格式的時間
        /// </summary>
        /// <param name="tick"></param>
        /// <returns></returns>
        public static DateTime UnixTimeStampToDateTime(long tick)
        {
            var timeStart = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1, 0, 0, 0, 0));
            // The count is taken as seconds and cast to int before the span is built.
            var timeToStart = new TimeSpan(0, 0, (int)tick);
            return timeStart + timeToStart;
        }
    }
}

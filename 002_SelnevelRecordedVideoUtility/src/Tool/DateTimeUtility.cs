using System;
using System.Globalization;

namespace Selnevel.RecordedVideoUtility.Tool
{
    /// <summary>
    /// Camera time strings to DateTime, and the display form of a time.
    /// </summary>
    public static class DateTimeUtility
    {
        /// <summary>
        /// Parses "yyyyMMddHHmmss"; throws on other text.
        /// </summary>
        public static DateTime Parse(string dateTime)
        {
            return DateTime.ParseExact(dateTime, "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Parses a "yyyyMMdd" date and a "HHmmss" time; throws on other text.
        /// </summary>
        public static DateTime Parse(string date, string time)
        {
            return Parse(date + time);
        }

        /// <summary>
        /// Date and time as shown to the user (current culture).
        /// </summary>
        public static string GetDateTimeString(this DateTime dateTime)
        {
            return dateTime.ToString("G", CultureInfo.CurrentCulture);
        }
    }
}

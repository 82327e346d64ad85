using System;
using System.Globalization;

namespace Selnevel.RecordedVideoUtility.Tool
{
    /// <summary>
    /// カメラの時刻文字列から DateTime への変換と、時刻の表示形式
    /// </summary>
    public static class DateTimeUtility
    {
        /// <summary>
        /// "yyyyMMddHHmmss" 形式の文字列を解析する。それ以外の文字列では例外になる
        /// </summary>
        public static DateTime Parse(string dateTime)
        {
            return DateTime.ParseExact(dateTime, "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// "yyyyMMdd" 形式の日付と "HHmmss" 形式の時刻を解析する。それ以外の文字列では例外になる
        /// </summary>
        public static DateTime Parse(string date, string time)
        {
            return Parse(date + time);
        }

        /// <summary>
        /// ユーザーに表示する日時の文字列 (現在のカルチャ)
        /// </summary>
        public static string GetDateTimeString(this DateTime dateTime)
        {
            return dateTime.ToString("G", CultureInfo.CurrentCulture);
        }
    }
}

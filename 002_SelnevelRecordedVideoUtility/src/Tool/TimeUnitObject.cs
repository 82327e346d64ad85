/*
 * Groups recording file entries under one time-zone string plus summer-time offset. The key is
 * compared by concatenating the two, so callers can find the group that matches a given
 * zone-and-offset text.
 */
using System;
using System.Collections.Generic;

namespace Selnevel.RecordedVideoUtility.Tool
{
    /// <summary>
    /// 時間単位設定値ごとにファイル情報を格納するクラス
    /// </summary>
    public class TimeUnitObject
    {
        /// <summary>
        /// 時間単位オブジェクトを初期化する。
        /// </summary>
        /// <param name="timeUnitZone">時間単位タイムゾーンの文字列。</param>
        /// <param name="summerTimeOffset">サマータイムオフセット</param>
        public TimeUnitObject(string timeUnitZone, int summerTimeOffset)
        {
            this.SummerTimeOffset = summerTimeOffset;
            this.timeUnitZoneLocal = timeUnitZone;

            // Each group starts with an empty list; the setter allows callers to swap in another
            // list.
            this.ImageInfoList = new List<RecFileInformation>();
        }

        private string timeUnitZoneLocal;
        /// <summary>
        /// サマータイムオフセット
        /// </summary>
        public int SummerTimeOffset
        {
            get;
            private set;
        }

        public List<RecFileInformation> ImageInfoList
        {
            get;
            set;
        }

        /// <summary>
        /// タイムゾーン文字列とサマータイムオフセットを連結した文字列と比較する
        /// </summary>
        /// <param name="timeUnitZoneStr"></param>
        /// <returns></returns>
        public int CompareTo(string timeUnitZoneStr)
        {
            // The offset is appended as its decimal text, so zone "+0900" with offset 0 compares
            // as "+09000". The result is a culture-sensitive string comparison: 0 on a match, and
            // negative or positive otherwise.
            return (this.timeUnitZoneLocal + this.SummerTimeOffset.ToString()).CompareTo(timeUnitZoneStr);
        }
    }
}

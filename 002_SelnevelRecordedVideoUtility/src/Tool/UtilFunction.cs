/*
 * Static helpers for culture-invariant date formatting and parsing, for building and matching the
 * names of downloaded folders and files, for checking paths, hardware IDs and strings, and for
 * loading images. GetEventTime and GetMoiveFolderName both format through DateTimeToString, so
 * names use ASCII digits whatever the user's culture is. The only state is the read-only list of
 * supported IDs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Media.Imaging;

using Selnevel.RecordedVideoUtility.Data;

namespace Selnevel.RecordedVideoUtility.Tool
{
    /// <summary>
    /// 一覧、ダウンロードフォルダの構成、プレーヤーで共通に使う関数
    /// </summary>
    public static class UtilFunction
    {
        /// <summary>
        /// 対応するカメラ機種のハードウェアID (info.cgi の s.hardware.id)
        /// </summary>
        static readonly List<string> SUPPORT_HWID_LIST = new List<string> { "3A01", "3A02", "3A03", "3A04" };

        /// <summary>
        /// 値が設定されていて true の場合のみ true を返す (チェックボックスの状態)
        /// </summary>
        public static bool IsTrue(bool? value)
        {
            // A null value counts as false, so an indeterminate checkbox reads as unchecked.
            return value.HasValue && value.Value;
        }

        /// <summary>
        /// インバリアントカルチャで書式化する (カメラとファイル名には ASCII 数字の西暦日付を使うため)
        /// </summary>
        public static string DateTimeToString(this DateTime dateTime, string format)
        {
            return dateTime.ToString(format, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// インバリアントカルチャで解析する (DateTimeToString の逆)
        /// </summary>
        public static bool DateTimeTryParseExact(this string value, string format, DateTimeStyles style, out DateTime result)
        {
            return DateTime.TryParseExact(value, format, CultureInfo.InvariantCulture, style, out result);
        }

        /// <summary>
        /// ダウンロードしたファイルのカード上の時刻。ID は "stamp-HHmmss-cardID" で、HHmmss の部分を baseDate の
        /// 日付と結合する。ID に時刻の部分が無い場合は MinValue
        /// </summary>
        public static DateTime GetEventTime(this string id, DateTime baseDate)
        {
            // Only the second field split on dashes is used. If that field is 093015, the result
            // is baseDate's day at 09:30:15, and the time part of baseDate is dropped.
            string[] parts = id.Split('-');
            DateTime eventTime;
            // Parsing fails, and MinValue is returned, when the field is not six digits forming a
            // valid time, for example 246000.
            if (parts.Length > 1 && (baseDate.DateTimeToString("yyyyMMdd") + parts[1]).DateTimeTryParseExact("yyyyMMddHHmmss", DateTimeStyles.None, out eventTime))
            {
                return eventTime;
            }
            return DateTime.MinValue;
        }

        /// <summary>
        /// ホストフォルダの下の、一覧の1行分のフォルダ: "yyyyMMdd\HHmmss_HHmmss_offset_TYPE_CODEC"
        /// (開始日、カメラ時刻の開始・終了時刻、時間単位のオフセット)。IndexManager.SetLocalIndexData と
        /// MainWindow.LoadLocal が読み戻す
        /// </summary>
        public static string GetMoiveFolderName(IndexData data)
        {
            // A start of 09:30:15, a last date of 10:05:00 and an offset of 9 give
            // "startday\093015_100500_9_TYPE_CODEC". The day of RecLastDate is not written, and
            // DateOffset is formatted without an explicit culture.
            return data.RecStartDate.DateTimeToString("yyyyMMdd") + Path.DirectorySeparatorChar
                + string.Join("_", data.RecStartDate.DateTimeToString("HHmmss"), data.RecLastDate.DateTimeToString("HHmmss"),
                    data.DateOffset.ToString(), GetTypeFolderName(data.RecordType), GetCodecFolderName(data.Codec));
        }

        /// <summary>
        /// フォルダ名の録画種別の部分 (EVNT, MANL, UPLD, TIMR, STRM, ONVF)
        /// </summary>
        public static string GetTypeFolderName(BaseMovieData.RecType type)
        {
            return type.ToString();
        }

        /// <summary>
        /// フォルダ名のコーデックの部分 (JPEG, H264)
        /// </summary>
        public static string GetCodecFolderName(BaseMovieData.CodecType codec)
        {
            return codec.ToString();
        }

        /// <summary>
        /// ダウンロードしたファイルの名前: "stamp-HHmmss-cardID.ext" (stamp: Format_Snapshot、14桁)
        /// </summary>
        public static Regex GetFileNameRegex(string extension)
        {
            // The extension is escaped so that a dot in it matches literally. Case is ignored, so
            // .JPG and .jpg both match. The card ID must be one of E, M, U, T, O or R followed by
            // ten digits.
            return new Regex(@"^\d{14}-\d{6}-[EMUTOR]\d{10}\." + Regex.Escape(extension) + "$", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// 無効な文字を含まない絶対パスで、MAX_PATH に収まるかどうか
        /// </summary>
        public static bool IsValidFolder(string path)
        {
            try
            {
                // Only the last path segment is checked against the invalid file-name characters.
                // A relative path is rejected before GetFullPath could resolve it against the
                // current directory.
                if (string.IsNullOrEmpty(path) || path.IndexOfAny(Path.GetInvalidPathChars()) >= 0
                    || Path.GetFileName(path).IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || !Path.IsPathRooted(path))
                {
                    return false;
                }
                // The full path must stay under 260 characters. An exception from any of the Path
                // calls also returns false.
                return Path.GetFullPath(path).Length < 260;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// ハードウェアIDが対応機種のものかどうか。空や未知のIDは対応外
        /// </summary>
        public static bool IsSupportCamera(string hwid)
        {
            return !string.IsNullOrEmpty(hwid) && SUPPORT_HWID_LIST.Contains(hwid);
        }

        /// <summary>
        /// サロゲートペアの文字を含むかどうか
        /// </summary>
        public static bool IsSurrogatePairCharacters(string value)
        {
            // char.IsSurrogate matches either half of a pair, so a lone surrogate also returns
            // true. A null string returns false.
            return value != null && value.Any(char.IsSurrogate);
        }

        /// <summary>
        /// 画像ファイルを新しい BitmapImage にすべて読み込む (ファイルを開いたままにしない)。エラーの場合は false
        /// </summary>
        public static bool LoadImage(string path, ref BitmapImage image)
        {
            try
            {
                using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    image = new BitmapImage();
                    image.BeginInit();
                    // OnLoad decodes the whole stream during EndInit, so the image stays usable
                    // after the using block closes the file.
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.StreamSource = stream;
                    image.EndInit();
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}

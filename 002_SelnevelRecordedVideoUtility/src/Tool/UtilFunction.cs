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
    /// Helpers shared by the list, the download folder tree and the player.
    /// </summary>
    public static class UtilFunction
    {
        /// <summary>
        /// Hardware IDs (s.hardware.id of info.cgi) of the supported camera models.
        /// </summary>
        static readonly List<string> SUPPORT_HWID_LIST = new List<string> { "3A01", "3A02", "3A03", "3A04" };

        /// <summary>
        /// true only when the value is set and true (check box states).
        /// </summary>
        public static bool IsTrue(bool? value)
        {
            return value.HasValue && value.Value;
        }

        /// <summary>
        /// Formats with the invariant culture, so the camera and the file names get Gregorian dates in ASCII digits.
        /// </summary>
        public static string DateTimeToString(this DateTime dateTime, string format)
        {
            return dateTime.ToString(format, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Parses with the invariant culture, the counterpart of DateTimeToString.
        /// </summary>
        public static bool DateTimeTryParseExact(this string value, string format, DateTimeStyles style, out DateTime result)
        {
            return DateTime.TryParseExact(value, format, CultureInfo.InvariantCulture, style, out result);
        }

        /// <summary>
        /// The card time of a downloaded file: its ID is "stamp-HHmmss-cardID", the HHmmss field is joined to the
        /// date of baseDate. MinValue when the ID has no time field.
        /// </summary>
        public static DateTime GetEventTime(this string id, DateTime baseDate)
        {
            string[] parts = id.Split('-');
            DateTime eventTime;
            if (parts.Length > 1 && (baseDate.DateTimeToString("yyyyMMdd") + parts[1]).DateTimeTryParseExact("yyyyMMddHHmmss", DateTimeStyles.None, out eventTime))
            {
                return eventTime;
            }
            return DateTime.MinValue;
        }

        /// <summary>
        /// The folder of one list row below the host folder: "yyyyMMdd\HHmmss_HHmmss_offset_TYPE_CODEC"
        /// (start date, start and end time in camera time, offset in hours). IndexManager.SetLocalIndexData and
        /// MainWindow.LoadLocal read it back.
        /// </summary>
        public static string GetMoiveFolderName(IndexData data)
        {
            return data.RecStartDate.DateTimeToString("yyyyMMdd") + Path.DirectorySeparatorChar
                + string.Join("_", data.RecStartDate.DateTimeToString("HHmmss"), data.RecLastDate.DateTimeToString("HHmmss"),
                    data.DateOffset.ToString(), GetTypeFolderName(data.RecordType), GetCodecFolderName(data.Codec));
        }

        /// <summary>
        /// Record type part of the folder name (EVNT, MANL, UPLD, TIMR, STRM, ONVF).
        /// </summary>
        public static string GetTypeFolderName(BaseMovieData.RecType type)
        {
            return type.ToString();
        }

        /// <summary>
        /// Codec part of the folder name (JPEG, H264).
        /// </summary>
        public static string GetCodecFolderName(BaseMovieData.CodecType codec)
        {
            return codec.ToString();
        }

        /// <summary>
        /// Names of downloaded files: "stamp-HHmmss-cardID.ext" (stamp: Format_Snapshot, 14 digits).
        /// </summary>
        public static Regex GetFileNameRegex(string extension)
        {
            return new Regex(@"^\d{14}-\d{6}-[EMUTOR]\d{10}\." + Regex.Escape(extension) + "$", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Whether the path is a rooted path with no invalid characters and fits in MAX_PATH.
        /// </summary>
        public static bool IsValidFolder(string path)
        {
            try
            {
                if (string.IsNullOrEmpty(path) || path.IndexOfAny(Path.GetInvalidPathChars()) >= 0
                    || Path.GetFileName(path).IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || !Path.IsPathRooted(path))
                {
                    return false;
                }
                return Path.GetFullPath(path).Length < 260;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Whether the hardware ID belongs to a supported model; empty or unknown IDs are refused.
        /// </summary>
        public static bool IsSupportCamera(string hwid)
        {
            return !string.IsNullOrEmpty(hwid) && SUPPORT_HWID_LIST.Contains(hwid);
        }

        /// <summary>
        /// Whether the text holds a surrogate pair character.
        /// </summary>
        public static bool IsSurrogatePairCharacters(string value)
        {
            return value != null && value.Any(char.IsSurrogate);
        }

        /// <summary>
        /// Loads the image file fully into a new BitmapImage, so the file is not kept open. false on error.
        /// </summary>
        public static bool LoadImage(string path, ref BitmapImage image)
        {
            try
            {
                using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    image = new BitmapImage();
                    image.BeginInit();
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

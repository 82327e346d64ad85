using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace Selnevel.Common.Tools
{
    /// <summary>
    /// Reads the capture time a camera writes into its JPEG files: Exif DateTimeOriginal (0x9003, local camera
    /// time) with OffsetTimeOriginal (0x9011, "+09:00") in the APP1 segment.
    /// </summary>
    public static class JpegInformation
    {
        const ushort TAG_EXIF_IFD = 0x8769;
        const ushort TAG_DATETIME_ORIGINAL = 0x9003;
        const ushort TAG_OFFSET_TIME_ORIGINAL = 0x9011;

        /// <summary>
        /// Capture time of a JPEG file; see GetImageTime(byte[], ...).
        /// </summary>
        public static bool GetImageTime(string path, ref DateTime time, ref Int16 minutes)
        {
            try
            {
                return GetImageTime(File.ReadAllBytes(path), ref time, ref minutes);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Capture time of a JPEG as GMT, and the camera's time-zone offset in minutes (time + minutes is the
        /// local time). false, leaving both untouched, when the JPEG has no such Exif tags.
        /// </summary>
        public static bool GetImageTime(byte[] jpeg, ref DateTime time, ref Int16 minutes)
        {
            try
            {
                if (jpeg == null || jpeg.Length < 4 || jpeg[0] != 0xFF || jpeg[1] != 0xD8)
                {
                    return false;
                }
                // Walks the marker segments up to the start of the image data, looking for APP1 "Exif\0\0".
                int pos = 2;
                while (pos + 4 <= jpeg.Length && jpeg[pos] == 0xFF && jpeg[pos + 1] != 0xDA && jpeg[pos + 1] != 0xD9)
                {
                    int length = (jpeg[pos + 2] << 8) | jpeg[pos + 3];
                    if (jpeg[pos + 1] == 0xE1 && length >= 8 && Encoding.ASCII.GetString(jpeg, pos + 4, 6) == "Exif\0\0")
                    {
                        return ReadExifTime(jpeg, pos + 10, ref time, ref minutes);
                    }
                    pos += 2 + length;
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Reads both tags from the Exif IFD of the TIFF structure starting at tiff.
        /// </summary>
        private static bool ReadExifTime(byte[] data, int tiff, ref DateTime time, ref Int16 minutes)
        {
            bool little = data[tiff] == (byte)'I';
            int exifEntry = FindEntry(data, tiff, tiff + (int)ReadUInt32(data, tiff + 4, little), little, TAG_EXIF_IFD);
            if (exifEntry < 0)
            {
                return false;
            }
            int exifIfd = tiff + (int)ReadUInt32(data, exifEntry + 8, little);
            string original = ReadAscii(data, tiff, FindEntry(data, tiff, exifIfd, little, TAG_DATETIME_ORIGINAL), little);
            string offset = ReadAscii(data, tiff, FindEntry(data, tiff, exifIfd, little, TAG_OFFSET_TIME_ORIGINAL), little);
            DateTime localTime;
            if (original == null || offset == null || offset.Length != 6 || (offset[0] != '+' && offset[0] != '-')
                || !DateTime.TryParseExact(original, "yyyy:MM:dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out localTime))
            {
                return false;
            }
            int offsetMinutes = int.Parse(offset.Substring(1, 2), CultureInfo.InvariantCulture) * 60 + int.Parse(offset.Substring(4, 2), CultureInfo.InvariantCulture);
            minutes = (Int16)(offset[0] == '-' ? -offsetMinutes : offsetMinutes);
            time = localTime.AddMinutes(-minutes);
            return true;
        }

        /// <summary>
        /// Position of the 12-byte IFD entry with the tag, or -1.
        /// </summary>
        private static int FindEntry(byte[] data, int tiff, int ifd, bool little, ushort tag)
        {
            int count = ReadUInt16(data, ifd, little);
            for (int i = 0; i < count; i++)
            {
                int entry = ifd + 2 + i * 12;
                if (ReadUInt16(data, entry, little) == tag)
                {
                    return entry;
                }
            }
            return -1;
        }

        /// <summary>
        /// ASCII value of an entry (inline up to 4 bytes, else at an offset from tiff), without the trailing NULs.
        /// </summary>
        private static string ReadAscii(byte[] data, int tiff, int entry, bool little)
        {
            if (entry < 0 || ReadUInt16(data, entry + 2, little) != 2)
            {
                return null;
            }
            int count = (int)ReadUInt32(data, entry + 4, little);
            int start = count <= 4 ? entry + 8 : tiff + (int)ReadUInt32(data, entry + 8, little);
            return Encoding.ASCII.GetString(data, start, count).TrimEnd('\0');
        }

        private static int ReadUInt16(byte[] data, int pos, bool little)
        {
            return little ? data[pos] | (data[pos + 1] << 8) : (data[pos] << 8) | data[pos + 1];
        }

        private static uint ReadUInt32(byte[] data, int pos, bool little)
        {
            return little ? (uint)(ReadUInt16(data, pos, true) | (ReadUInt16(data, pos + 2, true) << 16))
                : (uint)((ReadUInt16(data, pos, false) << 16) | ReadUInt16(data, pos + 2, false));
        }
    }
}

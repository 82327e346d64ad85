/*
 * Checks JpegInformation.GetImageTime on images in the output Data folder: an Exif image yields
 * its time and a 540-minute (nine-hour) offset through the ref arguments, while bytes without Exif
 * and a missing path both return false.
 */
using System;
using System.IO;
using Selnevel.Common.Tools;
using Xunit;

namespace Selnevel.Tests
{
    public class RecordedVideoToolTests
    {
        static string DataPath(string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", name);
        }

        [Fact]
        public void JpegInformationReadsExifTimeAsGmtWithOffsetAndRefusesJpegWithout()
        {
            DateTime time = DateTime.MinValue;
            short minutes = 0;
            Assert.True(JpegInformation.GetImageTime(DataPath("Exif.jpg"), ref time, ref minutes));
            Assert.Equal(new DateTime(2024, 1, 5, 10, 30, 15), time);
            Assert.Equal(540, minutes);

            Assert.False(JpegInformation.GetImageTime(File.ReadAllBytes(DataPath("NoExif.jpg")), ref time, ref minutes));
            Assert.False(JpegInformation.GetImageTime(DataPath("missing.jpg"), ref time, ref minutes));
        }
    }
}

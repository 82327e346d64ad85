using Selnevel.Common.Tools;
using Xunit;
using static Selnevel.Common.Tools.ImageSizeForVBAdminTools;

namespace Selnevel.Tests
{
    public class ValueConversionForDigitalPTZTests
    {
        [Theory]
        [InlineData(VideoSeriesType.FullHD, 1920)]
        [InlineData(VideoSeriesType.HD720, 1280)]
        [InlineData(VideoSeriesType.QUAD_VGA, 1280)]
        public void ConversionPairsGiveBackTheirValue(VideoSeriesType series, int reference)
        {
            const int lens = 5000;
            // Pan -> X -> pan: X is a whole pixel, so pan comes back within half a pixel's worth of pan.
            foreach (int width in new[] { 128, 256, 640 })
            {
                for (int pan = -2500; pan <= 2500; pan += 125)
                {
                    int x = ValueConversionForDigitalPTZ.PanToX(pan, width, lens, series);
                    Assert.InRange(ValueConversionForDigitalPTZ.XToPan(x, width, lens, series) - pan, -lens / reference / 2 - 1, lens / reference / 2 + 1);
                }
            }
            // Width -> zoom -> width is exact for the crop widths (multiples of 128 within 128..640).
            for (int width = 128; width <= 640; width += 128)
            {
                int zoom = ValueConversionForDigitalPTZ.WidthToZoom(width, lens, series);
                Assert.Equal(width, ValueConversionForDigitalPTZ.ZoomToWidth(zoom, lens, series));
            }
            // Zoom -> width -> zoom comes back within half a width step; outside the crop range it is clamped.
            int step = lens * 128 / reference;
            for (int zoom = 128 * lens / reference; zoom <= 640 * lens / reference; zoom += 37)
            {
                int width = ValueConversionForDigitalPTZ.ZoomToWidth(zoom, lens, series);
                Assert.InRange(ValueConversionForDigitalPTZ.WidthToZoom(width, lens, series) - zoom, -step / 2 - 1, step / 2 + 1);
            }
            // A width of 192, halfway between the crop widths 128 and 256, goes up.
            Assert.Equal(256, ValueConversionForDigitalPTZ.ZoomToWidth(192 * lens / reference, lens, series));
            Assert.Equal(640, ValueConversionForDigitalPTZ.ZoomToWidth(lens, lens, series));
            Assert.Equal(128, ValueConversionForDigitalPTZ.ZoomToWidth(1, lens, series));
            Assert.Equal(int.MinValue, ValueConversionForDigitalPTZ.ZoomToWidth(100, 0, series));
            Assert.Equal(int.MinValue, ValueConversionForDigitalPTZ.PanToX(100, 128, 0, series));
        }
    }
}

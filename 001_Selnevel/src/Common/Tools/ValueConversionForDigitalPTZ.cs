/*
 * Converts between camera pan, tilt and zoom values and a crop frame on a still image whose size
 * depends on the video series: 1920×1080 for FullHD, 1280×720 for HD720, and otherwise 1280 wide
 * for width and 960 high for height, in 4:3. Zoom maps to frame width as imageWidth × zoom / lens,
 * which RoundWidth then snaps to 128-pixel steps within the min and max crop widths. Pan and tilt
 * map to the frame's top-left corner, offset from the image center, with tilt scaled by a lens
 * derived from a 9/16 or 3/4 ratio. Each inverse method undoes its counterpart up to rounding, and
 * the getters supply per-series limits and steps.
 */
using System;
using Selnevel.Common.Tools;
using static Selnevel.Common.Tools.ImageSizeForVBAdminTools;
using System.Windows;

namespace Selnevel.Common.Tools
{
    public class ValueConversionForDigitalPTZ
    {
        #region constant
        // 静止画情報の表示範囲の変更できる最大値
        private const int MAXCROPIMGWIDTH0640 = 640;
        private const int MAXCROPIMGHEIGHT0360 = 360;

        // 静止画情報の表示範囲の変更できる最小値
        private const int MINCROPIMGWIDTH128 = 128;
        private const int MINCROPIMGHEIGHT072 = 72;

        //表示範囲の変更できる単位
        private const int CROPIMGUNITWIDTH128 = 128;
        private const int CROPIMGUNITHEIGHT072 = 72;

        // 静止画情報の枠の表示変換の単位
        private const int POSITIONUNIT64 = 64;  //枠の表示変換の単位
        #endregion

        /// <summary>
        /// ビデオシリーズタイプごとの静止画情報の表示範囲の変更できる最大値情報(最大クロップ枠幅/最大クロップ枠高さ)を取得します
        /// </summary>
        public static Size GetMaxCropImageSize(VideoSeriesType videoSeries)
        {
            switch (videoSeries)
            {
                case VideoSeriesType.FullHD:
                    return new Size(MAXCROPIMGWIDTH0640, MAXCROPIMGHEIGHT0360);
                case VideoSeriesType.HD720:
                    return new Size(MAXCROPIMGWIDTH0640, MAXCROPIMGHEIGHT0360);
                default:
                    // Series other than FullHD and HD720 get a 4:3 limit of 640×480 rather than
                    // 640×360.
                    return new Size(MAXCROPIMGWIDTH0640, 480);
            }
        }

        /// <summary>
        /// ビデオシリーズタイプごとの静止画情報の表示範囲の変更できる最小値情報(最小クロップ枠幅/最小クロップ枠高さ)を取得します
        /// </summary>
        public static Size GetMinCropImageSize(VideoSeriesType videoSeries)
        {
            switch (videoSeries)
            {
                case VideoSeriesType.FullHD:
                    return new Size(MINCROPIMGWIDTH128, MINCROPIMGHEIGHT072);
                case VideoSeriesType.HD720:
                    return new Size(MINCROPIMGWIDTH128, MINCROPIMGHEIGHT072);
                default:
                    // The 4:3 minimum is 128×96, keeping the same aspect as the maximum.
                    return new Size(MINCROPIMGWIDTH128, 96);
            }
        }

        /// <summary>
        /// ビデオシリーズタイプごとの静止画情報の表示範囲の変更できる単位を取得します
        /// </summary>
        public static int GetCropImageUnitWidth(VideoSeriesType videoSeries)
        {
            switch (videoSeries)
            {
                case VideoSeriesType.FullHD:
                    return CROPIMGUNITWIDTH128;
                case VideoSeriesType.HD720:
                    return CROPIMGUNITWIDTH128;
                default:
                    return CROPIMGUNITWIDTH128;
            }
        }

        public static int GetCropImageUnitHeight(VideoSeriesType videoSeries)
        {
            switch (videoSeries)
            {
                case VideoSeriesType.FullHD:
                    return CROPIMGUNITHEIGHT072;
                case VideoSeriesType.HD720:
                    return CROPIMGUNITHEIGHT072;
                default:
                    // The 4:3 height step is 96, pairing with the 128 width step, while 16:9
                    // series step by 72.
                    return 96;
            }
        }

        /// <summary>
        /// Together with GetCropImageHeightRatio this gives 16:9 for FullHD and HD720 and 4:3 for
        /// any other series.
        /// </summary>
        public static int GetCropImageWidthRatio(VideoSeriesType videoSeries)
        {
            switch (videoSeries)
            {
                case VideoSeriesType.FullHD:
                case VideoSeriesType.HD720:
                    return 16;
                default:
                    return 4;
            }
        }

        public static int GetCropImageHeightRatio(VideoSeriesType videoSeries)
        {
            switch (videoSeries)
            {
                case VideoSeriesType.FullHD:
                case VideoSeriesType.HD720:
                    return 9;
                default:
                    return 3;
            }
        }

        /// <summary>
        /// ビデオシリーズタイプごとの静止画情報の枠の大きさの変化する単位（水平方向）を取得します
        /// </summary>
        public static int GetImagePositionUnitHorizontal(VideoSeriesType videoSeries)
        {
            switch (videoSeries)
            {
                case VideoSeriesType.FullHD:
                    return POSITIONUNIT64;
                case VideoSeriesType.HD720:
                    return POSITIONUNIT64;
                default:
                    return POSITIONUNIT64;
            }
        }

        public static int GetImagePositionUnitVertical(VideoSeriesType videoSeries)
        {
            switch (videoSeries)
            {
                case VideoSeriesType.FullHD:
                    // The vertical unit is 1 for every series, while the horizontal unit is 64.
                    return 1;
                case VideoSeriesType.HD720:
                    return 1;
                default:
                    return 1;
            }
        }

        public static int ZoomToWidth(int zoom, int lens, VideoSeriesType videoSeries)
        {
            // A lens of zero or less returns int.MinValue before any division. PanToX and TiltToY
            // check only for zero.
            if(lens <= 0)
            {
                return int.MinValue;
            }

            int width = 0;

            switch (videoSeries)
            {
                case VideoSeriesType.FullHD:
                    // Example: zoom 100, lens 400 gives 1920×100/400 = 480, and RoundWidth turns
                    // that into 512.
                    width = (int)Math.Round((double)(1920 * zoom) / lens, MidpointRounding.AwayFromZero);
                    break;

                case VideoSeriesType.HD720:
                    width = (int)Math.Round((double)(1280 * zoom) / lens, MidpointRounding.AwayFromZero);
                    break;

                 default:
                    width = (int)Math.Round((double)(1280 * zoom) / lens, MidpointRounding.AwayFromZero);
                    break;
            }

            return RoundWidth(width, videoSeries);
        }

        /// <summary>
        /// Truncates to a multiple of 128, then moves up one step when the value is at least
        /// halfway. For example 480 becomes 384 and then 512, because 512−480 = 32 is at most
        /// 480−384 = 96. The result is then clamped to the series' min and max widths, so it always
        /// lies between 128 and 640.
        /// </summary>
        public static int RoundWidth(int width, VideoSeriesType videoSeries)
        {
            //128の倍数だけを取り出し、四捨五入する
            int roundedWidth = (width / GetCropImageUnitWidth(videoSeries)) * GetCropImageUnitWidth(videoSeries);
            // This rounds to the nearest multiple of the unit, and an exact tie goes up. For
            // example, 200 and 192 become 256.
            if ((roundedWidth + GetCropImageUnitWidth(videoSeries)) - width <= width - roundedWidth)
            {
                roundedWidth += GetCropImageUnitWidth(videoSeries);
            }

            //RemitConfBの範囲を満たしているか計算
            return Math.Min(Math.Max(roundedWidth, (int)((GetMinCropImageSize(videoSeries)).Width)), (int)((GetMaxCropImageSize(videoSeries)).Width));
        }

        public static int WidthToZoom(int width, int lens, VideoSeriesType videoSeries)
        {
            switch (videoSeries)
            {
                case VideoSeriesType.FullHD:
                    // Inverse of ZoomToWidth, but a width snapped by RoundWidth does not give back
                    // the first zoom. With width 512 and lens 400, 204800/1920 ≈ 106.67 rounds to
                    // 107, not 100.
                    return (int)Math.Round((double)(width * lens) / 1920, MidpointRounding.AwayFromZero);

                case VideoSeriesType.HD720:
                    return (int)Math.Round((double)(width * lens) / 1280, MidpointRounding.AwayFromZero);

                default:
                    return (int)Math.Round((double)(width * lens) / 1280, MidpointRounding.AwayFromZero);
            }
        }

        /// <summary>
        /// Computes x as imageWidth × pan / lens plus half the image minus half the frame, so pan 0
        /// centers the frame. For FullHD, width 512 and lens 400, pan 0 gives 704 and pan 100 gives
        /// 480 + 960 − 256 = 1184.
        /// </summary>
        public static int PanToX(int pan, int width, int lens, VideoSeriesType videoSeries)
        {
            if (lens == 0)
            {
                return int.MinValue;
            }

            switch (videoSeries)
            {
                case VideoSeriesType.FullHD:
                    return (int)Math.Round((double)(1920 * pan) / lens, MidpointRounding.AwayFromZero) + (1920 / 2) - ((int)Math.Round((double)(width) / 2, MidpointRounding.AwayFromZero));

                case VideoSeriesType.HD720:
                    return (int)Math.Round((double)(1280 * pan) / lens, MidpointRounding.AwayFromZero) + (1280 / 2) - ((int)Math.Round((double)(width) / 2, MidpointRounding.AwayFromZero));

                default:
                    return (int)Math.Round((double)(1280 * pan) / lens, MidpointRounding.AwayFromZero) + (1280 / 2) - ((int)Math.Round((double)(width) / 2, MidpointRounding.AwayFromZero));
            }
        }

        /// <summary>
        /// Adds back the half-frame and half-image offsets, then scales by lens / imageWidth. The
        /// division is by a constant, so lens 0 gives 0 rather than a sentinel. For example x 1184,
        /// width 512 and lens 400 give 480×400/1920 = 100.
        /// </summary>
        public static int XToPan(int x, int width, int lens, VideoSeriesType videoSeries)
        {
            switch (videoSeries)
            {
                case VideoSeriesType.FullHD:
                    return (int)Math.Round((double)((x - 1920 / 2 + ((int)Math.Round((double)(width) / 2, MidpointRounding.AwayFromZero))) * lens) / 1920, MidpointRounding.AwayFromZero);

                case VideoSeriesType.HD720:
                    return (int)Math.Round((double)((x - 1280 / 2 + ((int)Math.Round((double)(width) / 2, MidpointRounding.AwayFromZero))) * lens) / 1280, MidpointRounding.AwayFromZero);

                default:
                    return (int)Math.Round((double)((x - 1280 / 2 + ((int)Math.Round((double)(width) / 2, MidpointRounding.AwayFromZero))) * lens) / 1280, MidpointRounding.AwayFromZero);
            }
        }

        public static int TiltToY(int tilt, int height, int lens, VideoSeriesType videoSeries)
        {
            if (lens == 0)
            {
                return int.MinValue;
            }

            switch (videoSeries)
            {
                case VideoSeriesType.FullHD:
                    // The vertical lens is lens × 9/16 rounded, for example 400 → 225. The factor
                    // is negated, so a positive tilt gives a smaller y. With tilt 45 and height
                    // 288: −1080×45/225 = −216, plus 540, minus 144, gives 180.
                    return (int)Math.Round((double)(-1080 * tilt) / (double)((int)Math.Round(((double)lens * 9) / 16, MidpointRounding.AwayFromZero)),
                        MidpointRounding.AwayFromZero) + (1080 / 2) - ((int)Math.Round((double)(height) / 2, MidpointRounding.AwayFromZero));

                case VideoSeriesType.HD720:
                    return (int)Math.Round((double)(-720 * tilt) / (double)((int)Math.Round(((double)lens * 9) / 16, MidpointRounding.AwayFromZero)),
                        MidpointRounding.AwayFromZero) + (720 / 2) - ((int)Math.Round((double)(height) / 2, MidpointRounding.AwayFromZero));

                default:
                    // For 4:3 series the image height is 960 and the vertical lens uses 3/4
                    // instead of 9/16.
                    return (int)Math.Round((double)(-960 * tilt) / (double)((int)Math.Round(((double)lens * 3) / 4, MidpointRounding.AwayFromZero)),
                        MidpointRounding.AwayFromZero) + (960 / 2) - ((int)Math.Round((double)(height) / 2, MidpointRounding.AwayFromZero));
            }
        }

        public static int YToTilt(int y, int height, int lens, VideoSeriesType videoSeries)
        {
            switch (videoSeries)
            {
                case VideoSeriesType.FullHD:
                    // Inverse of TiltToY. The leading (double)(-1) makes the whole product
                    // floating point before the division by 1080. For example y 180, height 288
                    // and lens 400: −(180 − 540 + 144) = 216, times 225 is 48600, divided by 1080
                    // is 45.
                    return (int)Math.Round((double)(-1) * (y - (1080 / 2) + ((int)Math.Round((double)(height) / 2, MidpointRounding.AwayFromZero))) * (int)Math.Round(((double)lens * 9) / 16
                        , MidpointRounding.AwayFromZero) / 1080, MidpointRounding.AwayFromZero);

                case VideoSeriesType.HD720:
                    return (int)Math.Round((double)(-1) * (y - (720 / 2) + ((int)Math.Round((double)(height) / 2, MidpointRounding.AwayFromZero))) * (int)Math.Round(((double)lens * 9) / 16
                        , MidpointRounding.AwayFromZero) / 720, MidpointRounding.AwayFromZero);

                default:
                    return (int)Math.Round((double)(-1) * (y - (960 / 2) + ((int)Math.Round((double)(height) / 2, MidpointRounding.AwayFromZero))) * (int)Math.Round(((double)lens * 3) / 4
                        , MidpointRounding.AwayFromZero) / 960, MidpointRounding.AwayFromZero);
            }
        }
    }
}

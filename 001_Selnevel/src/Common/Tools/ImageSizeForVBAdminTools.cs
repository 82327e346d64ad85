/*
 * Works out the still and live image display size, and the matching received image size, for the
 * admin tool. The user's choice is kept in a registry value as a "WIDTHxHEIGHT" string. The
 * allowed pair of display sizes, index 0 small and index 1 large, depends on the default video
 * size set, so the same stored string can count as large under one set and small under the other.
 * GetDisplayImageSize reads through IsDisplayImageSizeLarge, SetDisplayImageSize writes only a
 * size from the current pair, and GetRecvImageSize maps a display size and video series to the
 * received size at the same index.
 */
using System;
using System.Runtime.CompilerServices;
using Selnevel.Common.Tools;
using System.Windows;
using Microsoft.Win32;

namespace Selnevel.Common.Tools
{
    /// <summary>
    /// VBAdminToolsで使用する各画像関連の設定値に関する情報保持ツール
    /// </summary>
    public class ImageSizeForVBAdminTools
    {
        /// <summary>静止画・ライブ画像表示サイズレジスト値名</summary>
        private const string REGISTRY_KEY_DISPLAY_STATUS = "DisplayStatusAdminTool";
        /// <summary>
        /// 表示サイズ設定リスト
        /// <para>コードの都合上変更で使用していないため、システム全体を正しく動作させる為には、
        /// SelnevelVB・VBAdminToolsの表示サイズリストを揃える必要がある。
        /// </para>
        /// </summary>
        private static Size[] displayImageSizeList
        {
            // The array is rebuilt on every access, so a change in the default video size set
            // takes effect on the next read with no cached state to reset.
            get
            {
                Size[] result = null;
                // Only SET_16_9 selects the 16:9 pair; any other value falls to the 4:3 pair.
                if ((DefaultVideoSizeSet.VideoSizeSet)DefaultVideoSizeSet.GetDefaultVideoSizeSet() == DefaultVideoSizeSet.VideoSizeSet.SET_16_9)
                {
                    result = new Size[] { new Size(480, 270), new Size(960, 540) };
                }
                else
                {
                    result = new Size[] { new Size(320, 240), new Size(640, 480) };
                }
                return result;
            }
        }

        /// <summary>受信画像サイズ(InfinitiR FullHD)</summary>
        private static readonly Size[] RECEIVE_IMAGE_SIZE_LIST_FULLHD = new Size[] { new Size(480, 270), new Size(960, 540) };
        /// <summary>受信画像サイズ(InfinitiR HD720)</summary>
        private static readonly Size[] RECEIVE_IMAGE_SIZE_LIST_HD720 = new Size[] { new Size(320, 180), new Size(640, 360) };
        /// <summary>受信画像サイズ(640x480/320x240)</summary>
        private static readonly Size[] RECEIVE_IMAGE_SIZE_LIST_QUADVGA = new Size[] { new Size(320, 240), new Size(640, 480) };
        /// <summary>受信画像がヴァリエーション</summary>
        public enum VideoSeriesType
        {
            /// <summary>InfinitiRフルHDサイズ</summary>
            FullHD = 0,
            /// <summary>InfinitiRHD720</summary>
            HD720,
            /// <summary>QUAD-VGA</summary>
            QUAD_VGA,
        }
        /// <summary>大小画像選択ナンバー</summary>
        private enum ImageSizeList
        {
            /// <summary>小画像選択ナンバー</summary>
            Small = 0,
            /// <summary>大画像選択ナンバー</summary>
            Large
        }

        /// <summary>
        /// 静止画・ライブ画像が大サイズ可否
        /// </summary>
        public static bool IsDisplayImageSizeLarge
        {
            get
            {
                string dStatus = RegistryControlForVBAdminTools.ReadRegistryValue(REGISTRY_KEY_DISPLAY_STATUS) as string;
                if (!string.IsNullOrEmpty(dStatus))
                {
                    // A stored "960x540" splits into "960" and "540"; RemoveEmptyEntries drops
                    // empty pieces, so "960xx540" also gives two parts.
                    string[] dataArray = dStatus.Split(new char[] { 'x' }, StringSplitOptions.RemoveEmptyEntries);
                    // int.Parse throws on a non-numeric part; the empty catch swallows that, so
                    // the property falls through to false.
                    try
                    {
                        // Large only when there are exactly two parts and they equal the large
                        // entry of the current pair; with the 4:3 pair, "960x540" is not large.
                        if (dataArray.Length == 2 &&
                            displayImageSizeList[(int)ImageSizeList.Large].Equals(new Size(int.Parse(dataArray[0]), int.Parse(dataArray[1]))))
                        {
                            return true;
                        }
                    }
                    catch { }
                }
                // Reached for a missing, empty, malformed or non-large value, so anything
                // unrecognised reads as the small size.
                return false;
            }
        }

        /// <summary>
        /// 静止画・ライブ画像表示サイズ取得メソッド
        /// </summary>
        /// <returns>静止画・ライブ画像表示サイズ</returns>
        public static Size GetDisplayImageSize()
        {
            // The registry is read again on each call through IsDisplayImageSizeLarge; every
            // result other than large gives the small entry.
            if (IsDisplayImageSizeLarge)
            {
                return displayImageSizeList[(int)ImageSizeList.Large];
            }
            return displayImageSizeList[(int)ImageSizeList.Small];
        }

        /// <summary>
        /// 静止画・ライブ画像表示サイズ設定メソッド
        /// </summary>
        /// <param name="displayImageSize">静止画・ライブ画像表示サイズ</param>
        public static void SetDisplayImageSize(Size displayImageSize)
        {
            Size chkSize;
            // A size outside the current pair, such as 800x600, is replaced by the small entry, so
            // this method only writes one of the two allowed sizes.
            if (displayImageSize.Equals(displayImageSizeList[(int)ImageSizeList.Small]) ||
                displayImageSize.Equals(displayImageSizeList[(int)ImageSizeList.Large]))
            {
                chkSize = displayImageSize;
            }
            else
            {
                chkSize = displayImageSizeList[(int)ImageSizeList.Small];
            }
            // Size holds doubles; the int casts drop any fraction, so the stored text stays
            // readable by int.Parse in IsDisplayImageSizeLarge.
            RegistryControlForVBAdminTools.WriteRegistryValue(REGISTRY_KEY_DISPLAY_STATUS,
                string.Format("{0}x{1}", (int)chkSize.Width, (int)chkSize.Height), RegistryValueKind.String);
        }

        /// <summary>
        /// 受信画像サイズ取得
        /// </summary>
        /// <param name="displayImageSize">静止画・ライブ画像表示サイズ</param>
        /// <param name="videoSeries">サイズ判定対象映像ヴァリエーション</param>
        /// <returns>受信画像の実サイズ</returns>
        public static Size GetRecvImageSize(Size displayImageSize, VideoSeriesType videoSeries)
        {
            // Only an exact match with the large display entry picks index 1; every other size,
            // including an unlisted one, picks the small received size.
            int setValue = displayImageSize.Equals(displayImageSizeList[(int)ImageSizeList.Large]) ?
                (int)ImageSizeList.Large : (int)ImageSizeList.Small;
            switch (videoSeries)
            {
                case VideoSeriesType.FullHD:
                    return RECEIVE_IMAGE_SIZE_LIST_FULLHD[setValue];
                case VideoSeriesType.HD720:
                    return RECEIVE_IMAGE_SIZE_LIST_HD720[setValue];
                // Covers QUAD_VGA and any undefined series value.
                default:
                    return RECEIVE_IMAGE_SIZE_LIST_QUADVGA[setValue];
            }
        }
    }
}

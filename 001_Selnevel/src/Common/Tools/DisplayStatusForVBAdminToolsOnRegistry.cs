/*
 * Stores the admin tool's display image size in the registry as a "WxH" string and reads it back,
 * allowing only 480x270 or 960x540. Reading falls back to 480x270 when the value is missing,
 * malformed or any other size. Writing replaces any other size with 480x270 before storing. Both
 * directions use RegistryControlForVBAdminTools under one value name.
 */
using System;
using Microsoft.Win32;
using System.Windows;

namespace Selnevel.Common.Tools
{
    /// <summary>
    /// 設定情報管理クラス
    /// </summary>
    public class DisplayStatusForVBAdminToolsOnRegistry
    {
        /// <summary>
        /// レジストリキー（表示ステータス）
        /// </summary>
        private const string REGISTRY_KEY_DISPLAY_STATUS = "DisplayStatusAdminTool";

        /// <summary>
        /// 画像サイズｘ方向（W: 480 )
        /// </summary>
        private const uint IMAGE_WIDTH_SMALL = 480;
        /// <summary>
        /// 画像サイズｙ方向（H: 270)
        /// </summary>
        private const uint IMAGE_HEIGHT_SMALL = 270;
        /// <summary>
        /// 画像サイズｘ方向（W: 960 )
        /// </summary>
        private const uint IMAGE_WIDTH_LARGE = 960;
        /// <summary>
        /// 画像サイズｙ方向（H: 540)
        /// </summary>
        private const uint IMAGE_HEIGHT_LARGE = 540;

        /// <summary>
        /// 表示画像サイズを取得する
        /// </summary>
        /// <returns>画像サイズ</returns>
        public static Size GetDisplayImageSize()
        {
            // Default result, kept unless the stored value parses to exactly 960 and 540.
            Size imgSize = new Size(IMAGE_WIDTH_SMALL, IMAGE_HEIGHT_SMALL);

            string imgSizeStr = RegistryControlForVBAdminTools.ReadRegistryValue(REGISTRY_KEY_DISPLAY_STATUS) as string;
            if (!string.IsNullOrEmpty(imgSizeStr))
            {
                // Empty entries are dropped, so "960x540" and "960xx540" both give the two parts
                // "960" and "540".
                string[] imgSizeStrs = imgSizeStr.Split(new char[] { 'x' }, StringSplitOptions.RemoveEmptyEntries);
                // uint.Parse throws on text such as "abc" or "-1", and the empty catch then leaves
                // the default size.
                try
                {
                    // Any other pair, for example 1920x1080, leaves the 480x270 default in place.
                    if (imgSizeStrs.Length == 2 && uint.Parse(imgSizeStrs[0]) == IMAGE_WIDTH_LARGE && uint.Parse(imgSizeStrs[1]) == IMAGE_HEIGHT_LARGE)
                    {
                        imgSize.Width = IMAGE_WIDTH_LARGE;
                        imgSize.Height = IMAGE_HEIGHT_LARGE;
                    }
                }
                catch
                {
                }
            }

            return imgSize;
        }

        /// <summary>
        /// 表示画像サイズを設定する
        /// </summary>
        /// <param name="displayImageSize">画像サイズ</param>
        public static void SetDisplayImageSize(Size displayImageSize)
        {
            Size imgSize = new Size(IMAGE_WIDTH_SMALL, IMAGE_HEIGHT_SMALL);

            // && binds tighter than ||, so only the two exact width and height pairs pass.
            if (displayImageSize.Width == IMAGE_WIDTH_SMALL && displayImageSize.Height == IMAGE_HEIGHT_SMALL ||
                displayImageSize.Width == IMAGE_WIDTH_LARGE && displayImageSize.Height == IMAGE_HEIGHT_LARGE)
            {
                imgSize = displayImageSize;
            }

            // The uint casts drop any fraction, and the resulting "960x540" form is what
            // GetDisplayImageSize splits and parses.
            string imgSizeStr = ((uint)imgSize.Width).ToString() + "x" + ((uint)imgSize.Height).ToString();

            RegistryControlForVBAdminTools.WriteRegistryValue(REGISTRY_KEY_DISPLAY_STATUS, imgSizeStr, RegistryValueKind.String);
        }
    }
}

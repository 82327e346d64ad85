/*
 * Tracks whether the H.264 decoder library is loaded, so H264DecControl loads it only when not yet
 * loaded and frees it only when loaded. A failed load leaves the flag false, so the next
 * LoadDecLib call tries again.
 */
using Selnevel.RecordedVideoUtility.Tool.Mov;

namespace Selnevel.RecordedVideoUtility.Tool
{
    public class H264DeoderUtility
    {
        /// <summary>
        /// デコーダーライブラリをロードしたかどうか
        /// </summary>
        private static bool isDecLibLoaded = false;

        /// <summary>
        /// デコードライブラリをロードする。
        /// </summary>
        /// <returns>
        /// bool ロードしたかどうか
        /// </returns>
        public static bool LoadDecLib()
        {
            if (isDecLibLoaded == false)
            {
                isDecLibLoaded = H264DecControl.LoadDecLib();
            }
            return isDecLibLoaded;
        }

        /// <summary>
        /// デコードライブラリをアンロードする。
        /// </summary>
        public static void FreeDecLib()
        {
            if (isDecLibLoaded == true)
            {
                H264DecControl.FreeDecLib();
                isDecLibLoaded = false;
            }
        }

    }
}

using System;
using System.Runtime.InteropServices;

namespace Selnevel.RecordedVideoUtility.Tool.Mov
{
    /// <summary>
    /// デコードした画像の情報 (デコーダーライブラリの構造体と同じ並び)
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct DecodedImageInfo
    {
        /// <summary>
        /// 画像データ (BGR24、デコーダーが次のデコードまで保持する)
        /// </summary>
        public IntPtr imageBuffer;

        /// <summary>
        /// 画像データのバイト数 (1行のバイト数 × 高さ)
        /// </summary>
        public int imageSize;

        /// <summary>
        /// 幅
        /// </summary>
        public int width;

        /// <summary>
        /// 高さ
        /// </summary>
        public int height;

        /// <summary>
        /// デコードにかかった時間 (ms)
        /// </summary>
        public int decodeTime;
    }
}

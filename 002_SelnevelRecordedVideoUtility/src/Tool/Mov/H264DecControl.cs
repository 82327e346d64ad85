using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Selnevel.RecordedVideoUtility.Tool.Mov
{
    /// <summary>
    /// H.264デコーダーライブラリ (H264Decoder.dll) の呼び出し
    /// </summary>
    public static class H264DecControl
    {
        private const string DEC_LIB_NAME = "H264Decoder";

        // LOAD_WITH_ALTERED_SEARCH_PATH: the library's own folder is searched for libiomp5md.dll.
        private const uint LOAD_WITH_ALTERED_SEARCH_PATH = 0x00000008;

        /// <summary>
        /// LoadLibraryで読み込んだダウンロード先のデコーダーライブラリ
        /// </summary>
        private static IntPtr decLibHandle = IntPtr.Zero;

        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr LoadLibraryEx(string fileName, IntPtr file, uint flags);

        [DllImport("kernel32", SetLastError = true)]
        private static extern bool FreeLibrary(IntPtr module);

        /// <summary>
        /// デコーダーのバージョンを取得する
        /// </summary>
        [DllImport(DEC_LIB_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int H264DecGetVersion();

        /// <summary>
        /// SPS/PPS (開始コードなしのNALユニット) からデコーダーを作成する。失敗時は IntPtr.Zero
        /// </summary>
        [DllImport(DEC_LIB_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr H264DecCreate(byte[] sps, int spsSize, byte[] pps, int ppsSize);

        /// <summary>
        /// 1アクセスユニット (開始コード付き) をデコードする。size 0 でデコーダーに残った画像を取り出す。
        /// 画像が出たら 1 (imageInfo に BGR24 画像)、出なければ 0、エラーは負の値
        /// </summary>
        [DllImport(DEC_LIB_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int H264DecDecode(IntPtr decoder, byte[] data, int size, ref DecodedImageInfo imageInfo);

        /// <summary>
        /// デコーダーを解放する
        /// </summary>
        [DllImport(DEC_LIB_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void H264DecFree(IntPtr decoder);

        /// <summary>
        /// デコーダーライブラリをロードする。
        /// </summary>
        /// <returns>ロードできたかどうか</returns>
        public static bool LoadDecLib()
        {
            // On Windows the library downloaded to %ProgramData%\Selnevel is loaded first, so the
            // DllImports above bind to it by its module name.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT && decLibHandle == IntPtr.Zero)
            {
                string path = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Selnevel"), DEC_LIB_NAME + ".dll");
                if (File.Exists(path))
                {
                    decLibHandle = LoadLibraryEx(path, IntPtr.Zero, LOAD_WITH_ALTERED_SEARCH_PATH);
                }
            }

            try
            {
                H264DecGetVersion();
                return true;
            }
            catch (DllNotFoundException)
            {
            }
            catch (EntryPointNotFoundException)
            {
            }
            catch (BadImageFormatException)
            {
            }
            FreeDecLib();
            return false;
        }

        /// <summary>
        /// デコーダーライブラリをアンロードする。
        /// </summary>
        public static void FreeDecLib()
        {
            if (decLibHandle != IntPtr.Zero)
            {
                FreeLibrary(decLibHandle);
                decLibHandle = IntPtr.Zero;
            }
        }
    }
}

using System.Windows;

namespace Selnevel.Common.NetWork.WVHttp
{
    /// <summary>
    /// WVHTTPクロップ配信用画像配信機能のパラメーター。クロップ配信時に、設定して使います。
    /// </summary>
    public class CropImageParameter
    {
        /// <summary>
        /// 設定ONOFF
        /// </summary>
        public enum OnOff {
            /// <summary>
            /// 設定なし
            /// </summary>
            none = -1,
            /// <summary>
            /// On
            /// </summary>
            on = 0,
            /// <summary>
            /// Off
            /// </summary>
            off = 1
        }
        /// <summary>
        /// ストリーム番号（一部機種ではストリーム切り替えできませんので、設定しません）
        /// </summary>
        public int StreamNumber { get; set; }
        /// <summary>
        ///	画像形式
        /// </summary>
        public string ImageType { get; set; }
        /// <summary>
        /// 画像サイズ
        /// </summary>
        public Size ImageSize { get; set; }
        /// <summary>
        /// 画像の品質。0-10 10は品質が良い（未使用と設定して下さい）
        /// </summary>
        public int ImageQuality { get; set; }
        /// <summary>
        /// フレームレート。
        /// </summary>
        public int FrameRate { get; set; }
        /// <summary>
        /// クロップ配信許可設定（0：on／1：off）
        /// </summary>
        public OnOff CropMode { get; set;}
        /// <summary>
        /// クロップエリアの大きさ
        /// </summary>
        public Size CropAreaSize { get; set; }

        /// <summary>
        /// このクラスのインスタンスを初期化します。
        /// </summary>
        public CropImageParameter()
        {
            // Defaults: stream 1, quality 0, frame rate -1 and crop mode none; a caller sets only
            // the fields it needs.
            StreamNumber = 1;
            ImageType = string.Empty;
            ImageQuality = 0;
            // Frame rate starts at -1, outside any real rate.
            FrameRate = -1;
            // Crop mode none is -1, distinct from on (0) and off (1), so "not set" can be told
            // apart from an explicit choice.
            CropMode = OnOff.none;
            // Both sizes start as 0 x 0 until the caller assigns them.
            ImageSize = new Size();
            CropAreaSize = new Size();
        }
    }
}

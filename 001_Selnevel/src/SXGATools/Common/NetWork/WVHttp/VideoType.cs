namespace Selnevel.Common.NetWork.WVHttp
{
    /// <summary>
    /// ビデオパラメータ
    /// </summary>
    public class VideoType
    {
        /// <summary>
        /// 横幅
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// 高さ
        /// </summary>
        public int Height { get; set; }

        /// <summary>
        /// 画像品質
        /// </summary>
        public int Q { get; set; }

        /// <summary>
        /// フレームレート
        /// </summary>
        public int FrameRate { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public VideoType()
        {
            // 各パラメータのデフォルト値を設定
            Width = 0;
            // Zero means "not set"; the query builders send only positive fields.
            Height = 0;
            Q = 0;
            FrameRate = 0;
        }
    }
}

namespace Selnevel.Common.NetWork.WVHttp
{
    /// <summary>
    /// video.cgiのパラメータ
    /// </summary>
    public class VideoStreamParameter
    {
        /// <summary>
        /// セッションID
        /// </summary>
        public string SessionID { get; set; }

        /// <summary>
        /// ビデオタイプ設定
        /// Width:イメージの横サイズ
        /// Height:イメージの縦サイズ
        /// Q:JPEG圧縮率
        /// FrameRate:フレームレート（0：製品の動作限界値、正数：指定したフレームレート） 
        /// </summary>
        public VideoType VidType { get; set; }

        /// <summary>
        /// 応答持続時間（秒）
        /// </summary>
        public int Duration { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public VideoStreamParameter()
        {
            SessionID = string.Empty;
            VidType = null;
            // -1 and 0 both leave duration off the query; only positive values are sent.
            Duration = -1;
        }
    }
}

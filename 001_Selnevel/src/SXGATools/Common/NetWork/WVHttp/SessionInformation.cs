namespace Selnevel.Common.NetWork.WVHttp
{
    /// <summary>
    /// Session情報
    /// </summary>
    public class SessionInformation
    {

        /// <summary>
        /// ビデオストリーム
        /// </summary>
        public string VideoStream = string.Empty;

        /// <summary>
        /// セッションＩＤ
        /// </summary>
        public string SessionID { get; set; }

        /// <summary>
        /// 指定IPアドレスの記録
        /// </summary>
        public string Host { get; set; }

        /// <summary>
        /// 接続時間(秒)
        /// </summary>
        public int Duration { get; set; }

        /// <summary>
        /// 優先順位
        /// </summary>
        public int Priority { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SessionInformation()
        {
            // VideoStream is a field rather than a property and keeps its own empty-string
            // initializer.
            SessionID = string.Empty;
            Host = string.Empty;
            // Zero duration and priority mean the open response held no such line or it has not
            // been read yet.
            Duration = 0;
            Priority = 0;
        }
    }
}

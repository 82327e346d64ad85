using System;
using System.Net.Cache;

namespace Selnevel.SXGATools.Common.NetWork
{
    /// <summary>
    /// Webリクエスト用設定クラス
    /// </summary>
    public class RequestSettings
    {
        /// <summary>
        /// Webリクエストメソッド情報
        /// </summary>
        public enum MethodType
        {
            /// <summary>
            /// GETのみ
            /// </summary>
            GET,

            /// <summary>
            /// POST
            /// </summary>
            POST,
        }

        /// <summary>
        /// 認証方法
        /// </summary>
        public enum AuthenticMethodType
        {
            /// <summary>
            /// 認証指定なし(1.x互換モード)
            /// </summary>
            NotUse,

            /// <summary>
            /// 認証方法未定
            /// </summary>
            Unknown,

            /// <summary>
            /// BASIC認証
            /// </summary>
            Basic,

            /// <summary>
            /// Digest認証
            /// </summary>
            Digest,
        }

        /// <summary>
        /// 接続タイムアウトデフォルト値[30.0s]
        /// </summary>
        public const int DEFAULT_CONNECT_TIMEOUT = 30000;

        /// <summary>
        /// データ読み込みタイムアウトデフォルト値[20.0s]
        /// </summary>
        public const int DEFAULT_READ_TIMEOUT = 20000;

        /// <summary>
        /// データ送信タイムアウトデフォルト値[20.0s]
        /// </summary>
        public const int DEFAULT_WRITE_TIMEOUT = 20000;

        /// <summary>
        /// UserAgentデフォルト値
        /// </summary>
        public const string DEFAULT_USERAGENT = "VB Administrator Tools";


        #region プロパティ

        /// <summary>
        /// Webリクエストメソッド情報　デフォルト値：GET
        /// </summary>
        public MethodType Method { get; set; }

        /// <summary>
        /// キャッシュレベル属性　デフォルト値：Default
        /// </summary>
        public RequestCacheLevel CacheLevel { get; set; }

        /// <summary>
        /// 接続タイムアウト値　デフォルト値：30秒
        /// </summary>
        public int ConnectTimeout { get; set; }

        /// <summary>
        /// 読み込みタイムアウト値　デフォルト値：20秒
        /// </summary>
        public int ReadTimeout { get; set; }

        /// <summary>
        /// 書き込みタイムアウト値　デフォルト値：20秒
        /// </summary>
        public int WriteTimeout { get; set; }

        /// <summary>
        /// 使用キーアライブ属性　デフォルト値：true
        /// </summary>
        public bool KeepAlive { get; set; }

        /// <summary>
        /// UserAgent属性　デフォルト値：VB Administrator Tools
        /// </summary>
        public string UserAgent { get; set; }

        /// <summary>
        /// POSTリクエストのcontent-type　デフォルト値：text/plain
        /// </summary>
        public string ContentType { get; set; }

        /// <summary>
        /// POSTリクエストのコンテンツデータ　デフォルト値：null
        /// </summary>
        public byte[] ContentData { get; set; }

        /// <summary>
        /// HTTP認証事前送信　デフォルト値：true
        /// </summary>
        public bool PreAuthenticate { get; set; }


        /// <summary>
        /// If-Modified-Sinceヘッダー　デフォルト値：DateTime.MinValue
        /// </summary>
        public DateTime IfModifiedSince { get; set; }

        /// <summary>
        /// カメラに対する認証方法　デフォルト値：NotUse
        /// </summary>
        public AuthenticMethodType AuthenticMethodForCamera { get; set; }

        /// <summary>
        /// プロキシサーバに対する認証方法　デフォルト値：NotUse
        /// </summary>
        public AuthenticMethodType AuthenticMethodForProxy { get; set; }

        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public RequestSettings()
        {
            // 各パラメータのデフォルト値を設定
            Method = MethodType.GET;
            // These defaults are what the workers use when a caller passes null settings.
            CacheLevel = RequestCacheLevel.Default;
            // Timeout values are in milliseconds, so 30000 is 30 seconds.
            ConnectTimeout = DEFAULT_CONNECT_TIMEOUT;
            ReadTimeout = DEFAULT_READ_TIMEOUT;
            WriteTimeout = DEFAULT_WRITE_TIMEOUT;
            KeepAlive = true;
            UserAgent = DEFAULT_USERAGENT;
            ContentType = "text/plain";
            // A null ContentData is the default, matching the GET method.
            ContentData = null;
            PreAuthenticate = true;
            // DateTime.MinValue is the default that marks the If-Modified-Since value as unset.
            IfModifiedSince = DateTime.MinValue;
            // NotUse on both sides is the default authentication choice for camera and proxy.
            AuthenticMethodForCamera = AuthenticMethodType.NotUse;
            AuthenticMethodForProxy = AuthenticMethodType.NotUse;
        }
    }
}

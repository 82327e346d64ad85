/*
 * Holds the per-request options that HttpProtocol.Connect applies to an HttpWebRequest, with
 * defaults for a keep-alive GET that sends plain credentials.
 */
using System;
using System.Net.Cache;

namespace Selnevel.Common.NetWork
{
    public class RequestSettings
    {
        public enum MethodType
        {
            GET,
            POST,
        }
        /// <summary>
        /// NotUse sends plain credentials for any scheme the server asks for. Unknown sends none,
        /// so Connect can learn Basic or Digest from the challenge and store it back here.
        /// </summary>
        public enum AuthenticMethodType
        {
            NotUse,
            Unknown,
            Basic,
            Digest,
        }

        /// <summary>
        /// Milliseconds, as HttpWebRequest.Timeout and the stream timeouts expect: 30 s to connect,
        /// 20 s per read or write.
        /// </summary>
        public const int DEFAULT_CONNECT_TIMEOUT = 30000;
        public const int DEFAULT_READ_TIMEOUT = 20000;
        public const int DEFAULT_WRITE_TIMEOUT = 20000;

        public MethodType Method { get; set; }
        public RequestCacheLevel CacheLevel { get; set; }
        public int ConnectTimeout { get; set; }
        public int ReadTimeout { get; set; }
        public int WriteTimeout { get; set; }
        public bool KeepAlive { get; set; }
        public string UserAgent { get; set; }
        public string ContentType { get; set; }
        public byte[] ContentData { get; set; }
        public bool PreAuthenticate { get; set; }
        public DateTime IfModifiedSince { get; set; }
        public System.Net.WebHeaderCollection Headers { get; set; }
        public AuthenticMethodType AuthenticMethodForCamera { get; set; }
        public AuthenticMethodType AuthenticMethodForProxy { get; set; }
        public const string DEFAULT_USERAGENT = "VB Administrator Tools";

        public RequestSettings()
        {
            Method = MethodType.GET;
            CacheLevel = RequestCacheLevel.Default;
            ConnectTimeout = DEFAULT_CONNECT_TIMEOUT;
            ReadTimeout = DEFAULT_READ_TIMEOUT;
            WriteTimeout = DEFAULT_WRITE_TIMEOUT;
            KeepAlive = true;
            UserAgent = DEFAULT_USERAGENT;
            ContentType = "text/plain";
            ContentData = null;
            PreAuthenticate = true;
            // MinValue is the marker Connect treats as no If-Modified-Since header.
            IfModifiedSince = DateTime.MinValue;
            // Null keeps the request's own header collection.
            Headers = null;
            AuthenticMethodForCamera = AuthenticMethodType.NotUse;
            AuthenticMethodForProxy = AuthenticMethodType.NotUse;
        }
    }
}

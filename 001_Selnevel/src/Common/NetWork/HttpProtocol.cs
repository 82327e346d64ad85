/*
 * Wraps one HttpWebRequest, HttpWebResponse and response-stream triple for a derived class.
 * Connect builds the request from a RequestSettings and opens the response stream, the Read
 * methods pull text or bytes from that stream, and Disconnect tears all three down again. Because
 * the three live in fields, a caller must Connect before reading and Disconnect before starting
 * over. Connect learns Basic or Digest authentication from a 401 or 407 challenge and retries, and
 * it also retries name-resolution failures. Disconnect and Cancel take the same lock, so a cancel
 * from another thread does not interleave with a normal teardown.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Text;

namespace Selnevel.Common.NetWork
{
    public class HttpProtocol
    {
        public delegate void CancelDelegate();
        public delegate void AuthenticMethodChangedDelegate(RequestSettings.AuthenticMethodType authenticMethod);
        public delegate void ExceptionDelegate(Exception exception);
        public delegate void LastModifiedDelegate(DateTime lastModified);

        /// <summary>
        /// 1 MiB: the initial size of readBuffer and the step by which ReadLine and ReadString grow
        /// it.
        /// </summary>
        private const int READING_SIZE_IN_BYTES = 1048576;
        /// <summary>
        /// Chunk size ReadAll passes to ReadByte; the chunks are joined into one array.
        /// </summary>
        private const int READ_ALL_SIZE_IN_BYTES = 1024;
        private const string DOWNLOAD_ENCODING = "utf-8";

        /// <summary>
        /// Also set from a WebException's Response inside Connect, so GetAuthenticMethod and
        /// GetResponseHeader can read headers of an error response.
        /// </summary>
        protected HttpWebResponse httpWebResponse;
        /// <summary>
        /// Guards teardown in Disconnect and Cancel, which may run on different threads.
        /// </summary>
        private object syncObject = new object();

        private Stream responseStream;
        private HttpWebRequest httpWebRequest;
        private ConnectionData connectionData;
        /// <summary>
        /// Shared scratch buffer for ReadLine and ReadString; it only grows, so a size reached for
        /// one long line stays for later reads.
        /// </summary>
        public byte[] readBuffer = new byte[READING_SIZE_IN_BYTES];

        public CancelDelegate Cancelled;
        /// <summary>
        /// Raised with the scheme Connect learned from a 401 challenge, just before it reconnects.
        /// </summary>
        public AuthenticMethodChangedDelegate CameraAuthenticMethodChanged;
        /// <summary>
        /// Raised with the scheme Connect learned from a 407 challenge, just before it reconnects.
        /// </summary>
        public AuthenticMethodChangedDelegate ProxyAuthenticMethodChanged;
        public ExceptionDelegate Except;
        /// <summary>
        /// Called by Connect with the response's Last-Modified value after each successful request,
        /// before the stream is opened.
        /// </summary>
        public LastModifiedDelegate LastModified;

        protected BackgroundWorker backgroundWorker;
        /// <summary>
        /// Kept on the instance, so the limit of three retries is shared by every Connect call made
        /// through it.
        /// </summary>
        private int dnsRetryCount;
        private const int DNS_RETRY_LIMIT = 3;

        public HttpProtocol(ConnectionData connectData)
        {
            connectionData = new ConnectionData(connectData);
        }

        ~HttpProtocol()
        {
            // Finalizer releases the request, response and stream if the owner never called
            // Disconnect.
            Disconnect();
        }

        /// <summary>
        /// Returns false only when connectionData or reqSettingsData is null; other failures throw
        /// after Disconnect. On success the response stream is open for the Read methods.
        /// reqSettingsData is changed in place when an auth scheme is learned from a challenge.
        /// </summary>
        protected bool Connect(string command, RequestSettings reqSettingsData)
        {
            try
            {
                if (connectionData == null || reqSettingsData == null)
                {
                    return false;
                }
                // http(s)://hostName/command
                string commandUri = (connectionData.ConnectType == ConnectionData.ConnectionType.SSL ? "https://" : "http://") + connectionData.HostName + "/" + command;
                httpWebRequest = (HttpWebRequest)(HttpWebRequest.Create(commandUri));

                httpWebRequest.Method = reqSettingsData.Method.ToString();
                httpWebRequest.Timeout = reqSettingsData.ConnectTimeout;
                httpWebRequest.CachePolicy = new System.Net.Cache.RequestCachePolicy(reqSettingsData.CacheLevel);
                httpWebRequest.KeepAlive = reqSettingsData.KeepAlive;
                httpWebRequest.UserAgent = reqSettingsData.UserAgent;
                httpWebRequest.PreAuthenticate = reqSettingsData.PreAuthenticate;
                // MinValue means the header is left out.
                if (reqSettingsData.IfModifiedSince != DateTime.MinValue) { httpWebRequest.IfModifiedSince = reqSettingsData.IfModifiedSince; }
                if (reqSettingsData.Headers != null) { httpWebRequest.Headers = reqSettingsData.Headers; }
                // No user name, or an Unknown scheme, sends no credentials. With Unknown the first
                // request goes out bare so the server's 401 challenge can name the scheme, which
                // the catch block then picks up.
                if ((string.IsNullOrEmpty(connectionData.UserName)) || (reqSettingsData.AuthenticMethodForCamera == RequestSettings.AuthenticMethodType.Unknown))
                {
                    httpWebRequest.Credentials = null;
                }
                else if (reqSettingsData.AuthenticMethodForCamera == RequestSettings.AuthenticMethodType.NotUse)
                {
                    // NotUse hands plain credentials to the framework, which answers whatever
                    // scheme the server asks for.
                    httpWebRequest.Credentials = new NetworkCredential(connectionData.UserName, connectionData.Password);
                }
                else
                {
                    // Basic or Digest: the cache binds the credentials to this exact URI and to
                    // the scheme named by the enum's text, so they are offered for that scheme
                    // only.
                    CredentialCache credentialCache = new CredentialCache();
                    credentialCache.Add(new Uri(commandUri), reqSettingsData.AuthenticMethodForCamera.ToString(), new NetworkCredential(connectionData.UserName, connectionData.Password));
                    httpWebRequest.Credentials = credentialCache;
                }
                if ((string.IsNullOrEmpty(connectionData.ProxyUserName)) || (reqSettingsData.AuthenticMethodForProxy == RequestSettings.AuthenticMethodType.Unknown))
                {
                    // Proxy can be null when none is configured.
                    if (httpWebRequest.Proxy != null) { httpWebRequest.Proxy.Credentials = null; }
                }
                else if (reqSettingsData.AuthenticMethodForProxy == RequestSettings.AuthenticMethodType.NotUse)
                {
                    httpWebRequest.Proxy.Credentials = new NetworkCredential(connectionData.ProxyUserName, connectionData.ProxyPassword);
                }
                else
                {
                    CredentialCache credentialCache = new CredentialCache();
                    // A known proxy scheme replaces the default proxy with an explicit one at the
                    // system proxy's address for this URI, carrying credentials bound to that
                    // scheme.
                    Uri ProxyUri = WebRequest.GetSystemWebProxy().GetProxy(new Uri(commandUri));
                    credentialCache.Add(ProxyUri, reqSettingsData.AuthenticMethodForProxy.ToString(), new NetworkCredential(connectionData.ProxyUserName, connectionData.ProxyPassword));
                    httpWebRequest.Proxy = new WebProxy() { Address = ProxyUri, Credentials = credentialCache };
                }
                if (reqSettingsData.Method == RequestSettings.MethodType.POST)
                {
                    httpWebRequest.ContentType = reqSettingsData.ContentType;
                    // Length is zero when there is no body; any body is written and its stream
                    // closed before GetResponse is called.
                    httpWebRequest.ContentLength = reqSettingsData.ContentData != null ? reqSettingsData.ContentData.Length : 0;
                    // Turned off so the body is sent at once instead of waiting for a 100 Continue
                    // reply.
                    httpWebRequest.ServicePoint.Expect100Continue = false;
                    if (reqSettingsData.ContentData != null)
                    {
                        Stream writer = null;
                        try
                        {
                            writer = httpWebRequest.GetRequestStream();
                            writer.Write(reqSettingsData.ContentData, 0, reqSettingsData.ContentData.Length);
                        }
                        catch
                        {
                            throw;
                        }
                        finally
                        {
                            if (writer != null) { writer.Close(); }
                        }
                    }
                }

                // Non-success statuses throw a WebException with ProtocolError here and land in
                // the catch block.
                httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                if (httpWebResponse.StatusCode == HttpStatusCode.OK)
                {
                    // A 200 can still carry an error code in this header. Any non-empty value
                    // other than "0" becomes a WebException with status Success, which the catch
                    // block does not retry, so it disconnects and rethrows.
                    string livescopeStatus = httpWebResponse.GetResponseHeader("Livescope-Status");
                    if (!string.IsNullOrEmpty(livescopeStatus) && livescopeStatus != "0")
                    {
                        throw new WebException("Livescope-Status:" + livescopeStatus, null, WebExceptionStatus.Success, httpWebResponse);
                    }
                }

                if (LastModified != null) { LastModified(httpWebResponse.LastModified); }

                responseStream = httpWebResponse.GetResponseStream();
                // The settings give these in milliseconds; ReadTimeout bounds each Read call made
                // by the Read methods.
                responseStream.ReadTimeout = reqSettingsData.ReadTimeout;
                responseStream.WriteTimeout = reqSettingsData.WriteTimeout;
            }
            catch (Exception e)
            {
                // Only protocol errors that carry a response can be retried for authentication,
                // and that response is kept in httpWebResponse so GetAuthenticMethod can read the
                // challenge header.
                if ((e is WebException) && (((WebException)e).Status == WebExceptionStatus.ProtocolError) && (((WebException)e).Response != null))
                {
                    httpWebResponse = (HttpWebResponse)((WebException)e).Response;
                    // A retry happens only while the scheme is still Unknown. A second 401 after
                    // the scheme was set falls through and is rethrown, which stops the retries.
                    if ((httpWebResponse.StatusCode == HttpStatusCode.Unauthorized) && (reqSettingsData.AuthenticMethodForCamera == RequestSettings.AuthenticMethodType.Unknown))
                    {
                        RequestSettings.AuthenticMethodType authenticMethod = RequestSettings.AuthenticMethodType.Unknown;
                        // Prefers Digest over Basic; if the header names neither, there is no
                        // retry and the original exception is rethrown.
                        if (GetAuthenticMethod(true, out authenticMethod))
                        {
                            reqSettingsData.AuthenticMethodForCamera = authenticMethod;
                            // The old response is released first because the nested Connect
                            // overwrites the request, response and stream fields.
                            Disconnect();
                            if (CameraAuthenticMethodChanged != null) { CameraAuthenticMethodChanged(reqSettingsData.AuthenticMethodForCamera); }
                            Connect(command, reqSettingsData);
                            return true;
                        }
                    }
                    else if ((httpWebResponse.StatusCode == HttpStatusCode.ProxyAuthenticationRequired) && (reqSettingsData.AuthenticMethodForProxy == RequestSettings.AuthenticMethodType.Unknown))
                    {
                        RequestSettings.AuthenticMethodType authenticMethod = RequestSettings.AuthenticMethodType.Unknown;
                        if (GetAuthenticMethod(false, out authenticMethod))
                        {
                            reqSettingsData.AuthenticMethodForProxy = authenticMethod;
                            Disconnect();
                            if (ProxyAuthenticMethodChanged != null) { ProxyAuthenticMethodChanged(reqSettingsData.AuthenticMethodForProxy); }
                            Connect(command, reqSettingsData);
                            return true;
                        }
                    }
                }
                else if ((e is WebException) && (((WebException)e).Status == WebExceptionStatus.NameResolutionFailure) && (dnsRetryCount < DNS_RETRY_LIMIT))
                {
                    dnsRetryCount++;
                    Disconnect();
                    Connect(command, reqSettingsData);
                    return true;
                }

                // All other failures release resources before propagating, so the caller is never
                // left holding a half-open response.
                Disconnect();
                throw e;
            }

            return true;
        }

        /// <summary>
        /// Can be called repeatedly: each object is released once and its field is cleared, so
        /// later calls skip it.
        /// </summary>
        protected void Disconnect()
        {
            lock (syncObject)
            {
                if (responseStream != null)
                {
                    responseStream.Close();
                    responseStream.Dispose();
                    responseStream = null;
                }
                if (httpWebResponse != null)
                {
                    httpWebResponse.Close();
                    httpWebResponse = null;
                }
                if (httpWebRequest != null)
                {
                    httpWebRequest.Abort();
                    httpWebRequest = null;
                }
            }
        }

        /// <summary>
        /// Acts only while the background worker is busy. It asks the worker to stop, then aborts
        /// and closes the connection objects under the same lock that Disconnect uses.
        /// </summary>
        public void Cancel()
        {
            if (backgroundWorker != null && backgroundWorker.IsBusy)
            {
                backgroundWorker.CancelAsync();

                lock (syncObject)
                {
                    if (httpWebRequest != null)
                    {
                        httpWebRequest.Abort();
                        httpWebRequest = null;
                    }
                    if (httpWebResponse != null)
                    {
                        httpWebResponse.Close();
                        httpWebResponse = null;
                    }
                    if (responseStream != null)
                    {
                        responseStream.Close();
                        responseStream = null;
                    }
                }
            }
        }

        /// <summary>
        /// Reads WWW-Authenticate for the camera or Proxy-Authenticate for the proxy, splits it on
        /// commas and matches each item by a case-insensitive prefix of the enum name. Example:
        /// 'Digest realm="a", qop="auth"' gives Digest.
        /// </summary>
        private bool GetAuthenticMethod(bool isCameraAuthentication, out RequestSettings.AuthenticMethodType authenticMethod)
        {
            string authenticHeader = GetResponseHeader(isCameraAuthentication ? "WWW-Authenticate" : "Proxy-Authenticate");
            if (!string.IsNullOrEmpty(authenticHeader))
            {
                string[] splitedString = authenticHeader.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string item in splitedString)
                {
                    if (item.StartsWith(RequestSettings.AuthenticMethodType.Digest.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        authenticMethod = RequestSettings.AuthenticMethodType.Digest;
                        return true;
                    }
                }
                // Basic wins only when no item starts with Digest, because the Digest pass runs
                // over every item first.
                foreach (string item in splitedString)
                {
                    if (item.StartsWith(RequestSettings.AuthenticMethodType.Basic.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        authenticMethod = RequestSettings.AuthenticMethodType.Basic;
                        return true;
                    }
                }
            }
            authenticMethod = RequestSettings.AuthenticMethodType.Unknown;
            return false;
        }

        protected string GetResponseHeader(string headerName)
        {
            // Returns empty rather than null when no response is held.
            return httpWebResponse == null ? string.Empty : httpWebResponse.GetResponseHeader(headerName);
        }

        /// <summary>
        /// Whether the last ReadLine reached the end of the response.
        /// </summary>
        protected bool IsEndOfStream { get; private set; }

        /// <summary>
        /// Reads one byte at a time up to and including a newline, so nothing past the line is
        /// taken from the stream. Example: the bytes 'ab\r\n' give total 4 and the result "ab".
        /// Returns empty when no stream is open, at the end of the stream, or for a blank line.
        /// </summary>
        protected string ReadLine()
        {
            if (responseStream != null)
            {
                int total = 0, read = 0;
                do
                {
                    read = responseStream.Read(readBuffer, total, 1);
                    total += read;
                    // Grows by 1 MiB once the buffer is full, so the next single-byte read always
                    // has room.
                    if (readBuffer.Length == total)
                    {
                        Array.Resize(ref readBuffer, readBuffer.Length + READING_SIZE_IN_BYTES);
                    }
                } while (read > 0 && readBuffer[total - 1] != Convert.ToByte('\n'));
                // True when the loop stopped because Read returned 0, even if this call still
                // returned a final line without a newline.
                IsEndOfStream = read == 0;

                if (total > 0)
                {
                    return Encoding.GetEncoding(DOWNLOAD_ENCODING).GetString(readBuffer, 0, total).Replace("\r", string.Empty).Replace("\n", string.Empty);
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Reads exactly size bytes and makes sure the text ends with a newline. If the stream ends
        /// early, the partial data is dropped and empty is returned.
        /// </summary>
        protected string ReadString(int size)
        {
            if (size > 0)
            {
                if (readBuffer.Length < size + 1)
                {
                    // Leaves one spare byte for an appended newline. Example: size 1048576 with
                    // the initial 1 MiB buffer gives 1048576 < 1048577, so it adds (1048577 /
                    // 1048576 + 1) * 1048576 = 2 MiB, for 3 MiB in all.
                    Array.Resize(ref readBuffer, readBuffer.Length + ((size + 1) / READING_SIZE_IN_BYTES + 1) * READING_SIZE_IN_BYTES);
                }

                int total = 0, read = 0;
                do
                {
                    read = responseStream.Read(readBuffer, total, size - total);
                    total += read;
                } while (read > 0 && total < size);

                if (total == size)
                {
                    // The spare byte at readBuffer[size] takes the newline when the data does not
                    // already end with one.
                    if (readBuffer[size - 1] != Convert.ToByte('\n'))
                    {
                        readBuffer[size] = Convert.ToByte('\n');
                        return Encoding.GetEncoding(DOWNLOAD_ENCODING).GetString(readBuffer, 0, size + 1);
                    }
                    else
                    {
                        return Encoding.GetEncoding(DOWNLOAD_ENCODING).GetString(readBuffer, 0, size);
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Reads the rest of the response and decodes it as UTF-8, appending a newline if the data
        /// lacks one; returns empty when there was no data.
        /// </summary>
        protected string ReadAllString()
        {
            byte[] readAllData = ReadAll();
            Encoding strEncode = Encoding.GetEncoding(DOWNLOAD_ENCODING);
            if (readAllData != null)
            {
                if (readAllData[readAllData.Length - 1] != Convert.ToByte('\n'))
                {
                    Array.Resize(ref readAllData, readAllData.Length + 1);
                    readAllData[readAllData.Length - 1] = Convert.ToByte('\n');
                }

                return strEncode.GetString(readAllData);
            }

            return string.Empty;
        }

        /// <summary>
        /// Fills up to size bytes, looping because one Read can return fewer. The array is trimmed
        /// to what arrived, and null means the stream gave nothing. Example: size 1024 with 600
        /// bytes left gives a 600-byte array, and the next call returns null.
        /// </summary>
        protected byte[] ReadByte(int size)
        {
            if ((responseStream != null) && (size > 0))
            {
                byte[] returnValue = new byte[size];
                byte[] readData = new byte[size];
                Array.Clear(returnValue, 0, size);

                int total = 0, read = 0;
                do
                {
                    Array.Clear(readData, 0, size - total);
                    read = responseStream.Read(readData, 0, size - total);
                    // Copies the whole scratch array, but only the first read bytes count; the
                    // zeros after them are overwritten by the next round or cut off by the final
                    // resize.
                    readData.CopyTo(returnValue, total);
                    total += read;
                    // The next scratch array is sized to the bytes still missing, so CopyTo at
                    // offset total never runs past returnValue.
                    readData = new byte[size - total];
                } while (read > 0 && total < size);

                Array.Resize(ref returnValue, total);
                return total > 0 ? returnValue : null;
            }

            return null;
        }

        /// <summary>
        /// Joins 1024-byte chunks until ReadByte returns null. Example: a 2500-byte body arrives as
        /// 1024, 1024 and 452 bytes and comes back as one 2500-byte array. Returns null for an
        /// empty body.
        /// </summary>
        protected byte[] ReadAll()
        {
            byte[] returnValue = null;
            byte[] readData = null;

            int total = 0;
            while ((readData = ReadByte(READ_ALL_SIZE_IN_BYTES)) != null)
            {
                Array.Resize(ref returnValue, (returnValue == null ? 0 : returnValue.Length) + readData.Length);
                readData.CopyTo(returnValue, total);
                total += readData.Length;
            }
            return returnValue;
        }
    }
}

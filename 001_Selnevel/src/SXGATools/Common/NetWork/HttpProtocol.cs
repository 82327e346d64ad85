/*
 * Base class that issues one HTTP request at a time to the host in its ConnectionData and reads
 * the response body as bytes or UTF-8 text. Connect builds the URL from the connection type, host
 * and command, applies RequestSettings, attaches camera and proxy credentials, sends any POST body
 * and opens the response stream. The request, response and stream are then held in fields that the
 * Read methods consume and that Disconnect or Cancel release under a shared lock. If a 401 or 407
 * arrives while the matching auth method is still Unknown, Connect reads the challenge header,
 * stores the scheme in the settings, raises a change delegate and reconnects. Derived classes run
 * their work on backgroundWorker so that Cancel can stop it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.ComponentModel;
using System.IO;
using System.Collections;


namespace Selnevel.SXGATools.Common.NetWork
{
	public class HttpProtocol
	{
		public delegate void CancelDelegate();
		public delegate void AuthenticMethodChangedDelegate(RequestSettings.AuthenticMethodType authenticMethod);
		public delegate void ExceptionDelegate(Exception exception);

		/// <summary>
		/// Connect also sets this from a WebException on a protocol error, so that
		/// GetResponseHeader can read challenge headers from failed responses.
		/// </summary>
		protected HttpWebResponse httpWebResponse = null;
		private Stream responseStream = null;

		/// <summary>
		/// HTTP通信要求データ。
		/// </summary>
		private HttpWebRequest httpWebRequest = null;
		/// <summary>
		/// 接続データ。
		/// </summary>
		private ConnectionData connectionData = null;

		/// <summary>
		/// HTTP通信が中止された時のイベントハンドラ。
		/// </summary>
		public CancelDelegate Cancelled = null;
		/// <summary>
		/// カメラ認証方式の変更通知用イベントハンドラ。
		/// </summary>
		public AuthenticMethodChangedDelegate CameraAuthenticMethodChanged = null;
		/// <summary>
		/// プロキシ認証方式の変更通知用イベントハンドラ。
		/// </summary>
		public AuthenticMethodChangedDelegate ProxyAuthenticMethodChanged = null;
		/// <summary>
		/// HTTP通信での例外を通知するイベントハンドラ。
		/// </summary>
		public ExceptionDelegate Except = null;

		/// <summary>
		/// Created by derived classes; Cancel acts only while this worker is busy.
		/// </summary>
		protected BackgroundWorker backgroundWorker = null;
		/// <summary>
		/// Guards the release of the request, response and stream, because Cancel runs on the
		/// caller's thread while the worker may be inside Disconnect.
		/// </summary>
		private object syncObject = new object();


		/// <summary>
		/// コンストラクタ。
		/// </summary>
		/// <param name="connectData"></param>
		public HttpProtocol(ConnectionData connectData)
		{
			connectionData = new ConnectionData(connectData);
		}

		/// <summary>
		/// デストラクタ。
		/// </summary>
		~HttpProtocol()
		{
			// Releases any open response or request when the object is finalized without an
			// explicit Disconnect.
			Disconnect();
		}

		/// <summary>
		/// 指定したコマンドで接続します。
		/// </summary>
		/// <param name="command"></param>
		/// <param name="reqSettingsData"></param>
		/// <returns></returns>
		protected bool Connect(string command, RequestSettings reqSettingsData)
		{
			try
			{
				// Missing data gives false rather than an exception, and callers then read
				// nothing.
				if (connectionData == null || reqSettingsData == null)
				{
					return false;
				}

				//URIの作成
				string uriString = ((connectionData.ConnectType == ConnectionData.ConnectionType.SSL) ? "https://" : "http://") + connectionData.HostName + "/" + command;

				httpWebRequest = (HttpWebRequest)HttpWebRequest.Create(uriString);
				httpWebRequest.Method = reqSettingsData.Method.ToString();						//HTTPメソッド
				httpWebRequest.Timeout = reqSettingsData.ConnectTimeout;						//接続タイムアウト
				httpWebRequest.CachePolicy = new System.Net.Cache.RequestCachePolicy(reqSettingsData.CacheLevel);	//キャッシュ
				httpWebRequest.KeepAlive = reqSettingsData.KeepAlive;							//キープアライブ
				httpWebRequest.UserAgent = reqSettingsData.UserAgent;							//ユーザーエージェント
				httpWebRequest.PreAuthenticate = reqSettingsData.PreAuthenticate;				//認証事前処理

				//カメラ認証
				if (!string.IsNullOrEmpty(connectionData.UserName) && reqSettingsData.AuthenticMethodForCamera != RequestSettings.AuthenticMethodType.Unknown)
				{
					// Basic uses a plain credential. Any other known method registers the
					// credential in a cache for this exact URI, under the scheme name from the
					// enum's ToString, such as Digest.
					if (reqSettingsData.AuthenticMethodForCamera == RequestSettings.AuthenticMethodType.Basic)
					{
						httpWebRequest.Credentials = new NetworkCredential(connectionData.UserName, connectionData.Password);
					}
					else
					{
						CredentialCache cache = new CredentialCache();
						cache.Add(new Uri(uriString), reqSettingsData.AuthenticMethodForCamera.ToString(), new NetworkCredential(connectionData.UserName, connectionData.Password));
						httpWebRequest.Credentials = cache;
					}
				}

				//プロキシ認証
				if (!string.IsNullOrEmpty(connectionData.ProxyUserName) && reqSettingsData.AuthenticMethodForProxy != RequestSettings.AuthenticMethodType.Unknown)
				{
					if (reqSettingsData.AuthenticMethodForProxy == RequestSettings.AuthenticMethodType.Basic)
					{
						httpWebRequest.Proxy.Credentials = new NetworkCredential(connectionData.ProxyUserName, connectionData.ProxyPassword);
					}
					else
					{
						CredentialCache cache = new CredentialCache();
						// For non-Basic proxy auth, the proxy is resolved from the system settings
						// for this URI and replaces the request's proxy with one that carries the
						// cached credential.
						Uri proxyUri = WebRequest.GetSystemWebProxy().GetProxy(new Uri(uriString));
						cache.Add(proxyUri, reqSettingsData.AuthenticMethodForProxy.ToString(), new NetworkCredential(connectionData.ProxyUserName, connectionData.ProxyPassword));
						httpWebRequest.Proxy = new WebProxy() { Address = proxyUri, Credentials = cache };
					}
				}

				//POST要求データ送信
				if (reqSettingsData.Method == RequestSettings.MethodType.POST)
				{
					httpWebRequest.ContentType = reqSettingsData.ContentType;		//Content-Type
					// Content-Length must be set before the request stream is opened; null content
					// sends a length of 0 and no body.
					httpWebRequest.ContentLength = (reqSettingsData.ContentData == null) ? 0 : reqSettingsData.ContentData.Length;	//Content-Length
					// Disables the Expect: 100-continue handshake so the body is sent without
					// waiting for an interim response. The setting lives on the ServicePoint for
					// this host, so other requests to that host share it.
					httpWebRequest.ServicePoint.Expect100Continue = false;

					//POSTデータがある時
					if (reqSettingsData.ContentData != null)
					{
						Stream requestStream = null;
						try
						{
							//要求ストリームを取得して書き込む
							requestStream = httpWebRequest.GetRequestStream();
							requestStream.Write(reqSettingsData.ContentData, 0, reqSettingsData.ContentData.Length);
						}
						catch
						{
							throw;
						}
						finally
						{
							//ストリームクローズ
							if (requestStream != null)
							{
								requestStream.Close();
							}
						}
					}
				}

				//応答データ受信
				httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();

				//応答状態確認
				if (httpWebResponse.StatusCode == HttpStatusCode.OK)
				{
					//Livescope_Statusが"0"で無い時はエラー
					string livescopeStatus = httpWebResponse.GetResponseHeader("Livescope-Status");

					// A 200 response still becomes an error when the Livescope-Status header is
					// present and is not "0". The WebException carries the response, and its
					// status is Success.
					if (!string.IsNullOrEmpty(livescopeStatus) && livescopeStatus != "0")
					{
						throw new WebException("Livescope-Status:" + livescopeStatus, null, WebExceptionStatus.Success, httpWebResponse);
					}
				}

				//応答ストリーム
				responseStream = httpWebResponse.GetResponseStream();

				// These timeouts apply to reading the body and are separate from the connect
				// Timeout set on the request.
				responseStream.ReadTimeout = reqSettingsData.ReadTimeout;
				responseStream.WriteTimeout = reqSettingsData.WriteTimeout;
			}
			catch (Exception ex)
			{
				if (ex is WebException)
				{
					// Only a protocol error that has a response can lead to a retry. The
					// Livescope-Status exception has status Success, so it skips this branch and
					// is rethrown.
					if ((((WebException)ex).Status == WebExceptionStatus.ProtocolError) && (((WebException)ex).Response != null))
					{
						httpWebResponse = (HttpWebResponse)((WebException)ex).Response;

						//401 Unauthorized
						if (httpWebResponse.StatusCode == HttpStatusCode.Unauthorized && reqSettingsData.AuthenticMethodForCamera == RequestSettings.AuthenticMethodType.Unknown)
						{
							//認証方法判別
							RequestSettings.AuthenticMethodType authMethod = RequestSettings.AuthenticMethodType.Unknown;

							// This retry happens at most once per method: after the method is
							// stored it is no longer Unknown, so a second 401 skips this branch
							// and is rethrown.
							if (GetAuthenticMethod(true, ref authMethod))
							{
								// The caller's settings object is updated in place, so later
								// requests that reuse it start with the discovered method.
								reqSettingsData.AuthenticMethodForCamera = authMethod;

								//切断して再接続
								Disconnect();

								//カメラ認証方法更新イベント
								if (CameraAuthenticMethodChanged != null)
								{
									CameraAuthenticMethodChanged(reqSettingsData.AuthenticMethodForCamera);
								}

								// The retry reuses the same command and settings. Exceptions from
								// it propagate out of this catch block, and its return value is
								// not checked.
								Connect(command, reqSettingsData);
								return true;
							}
						}
						//407 ProxyAuthenticationRequired
						else if (httpWebResponse.StatusCode == HttpStatusCode.ProxyAuthenticationRequired && reqSettingsData.AuthenticMethodForProxy == RequestSettings.AuthenticMethodType.Unknown)
						{
							//認証方法判別
							RequestSettings.AuthenticMethodType authMethod = RequestSettings.AuthenticMethodType.Unknown;

							if (GetAuthenticMethod(false, ref authMethod))
							{
								reqSettingsData.AuthenticMethodForProxy = authMethod;

								//切断して再接続
								Disconnect();

								//プロキシ認証方法更新イベント
								if (ProxyAuthenticMethodChanged != null)
								{
									ProxyAuthenticMethodChanged(reqSettingsData.AuthenticMethodForProxy);
								}

								Connect(command, reqSettingsData);
								return true;
							}
						}
					}
				}
				// Any other failure releases the request and response before the exception reaches
				// the caller.
				Disconnect();
				throw;
			}

			return true;
		}

		/// <summary>
		/// 切断処理 インスタンス破棄時に自動的に切断処理が行われますが、明示的にも呼び出す事が出来ます。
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
		/// 切断処理。
		/// 明示的な切断をする場合は、こちらの処理を呼び出して下さい。
		/// </summary>
		public void Cancel()
		{
			if (backgroundWorker != null && backgroundWorker.IsBusy)
			{
				// CancellationPending is set first so that the worker treats the exception caused
				// by the abort below as a cancellation.
				backgroundWorker.CancelAsync();

				lock (syncObject)
				{
					//HTTPリソース解放
					if (httpWebRequest != null)
					{
						// Aborting from this thread makes a blocking network call in the worker
						// fail, which ends the worker early.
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
		/// 認証方式を取得する。
		/// </summary>
		/// <param name="isCameraAuthentication">カメラ認証か否か。</param>
		/// <param name="authenticMethod">認証方式を示す文字列が返ります。</param>
		/// <returns>認証方式が取れたか否か。</returns>
		private bool GetAuthenticMethod(bool isCameraAuthentication, ref RequestSettings.AuthenticMethodType authenticMethod)
		{
			// Reads the challenge header from the 401 or 407 response that Connect stored in
			// httpWebResponse.
			string authenticStr = GetResponseHeader((isCameraAuthentication) ? "WWW-Authenticate" : "Proxy-Authenticate");

			// Matching is a case-insensitive prefix test, so "Digest realm=..." gives Digest. Any
			// other scheme returns false and leaves the argument unchanged.
			if (!string.IsNullOrEmpty(authenticStr))
			{
				//Basic認証
				if (authenticStr.StartsWith(RequestSettings.AuthenticMethodType.Basic.ToString(), StringComparison.OrdinalIgnoreCase))
				{
					authenticMethod = RequestSettings.AuthenticMethodType.Basic;
					return true;
				}

				//Digest認証
				if (authenticStr.StartsWith(RequestSettings.AuthenticMethodType.Digest.ToString(), StringComparison.OrdinalIgnoreCase))
				{
					authenticMethod = RequestSettings.AuthenticMethodType.Digest;
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// レスポンスヘッダを取得。
		/// </summary>
		/// <param name="headerName"></param>
		/// <returns></returns>
		protected string GetResponseHeader(string headerName)
		{
			//レスポンスヘッダ取得
			if (httpWebResponse != null)
			{
				return httpWebResponse.GetResponseHeader(headerName);
			}
			// Without a response, callers get an empty string rather than null.
			return string.Empty;
		}

		/// <summary>
		/// 行単位で受信データを読み込みます。
		/// </summary>
		/// <returns>入力された文字列。</returns>
		protected string ReadLine()
		{
			// With no open stream, an empty string is returned.
			if (responseStream != null)
			{
				ArrayList receiveBuff = new ArrayList();
				byte[] receiveByte = new byte[1];
				Encoding enc = Encoding.GetEncoding("utf-8");

				// Reads one byte at a time until LF or end of stream. CR bytes are dropped, so
				// CRLF and LF line endings read the same.
				while (responseStream.Read(receiveByte, 0, 1) != 0 && receiveByte[0] != '\n')
				{
					if ('\r' != receiveByte[0])
					{
						receiveBuff.Add(receiveByte[0]);
					}
				}
				// A line cut off by the end of stream gets an LF added; a line read up to its LF
				// is returned without it.
				if (receiveBuff.Count > 0 && receiveByte[0] != '\n')
				{
					receiveBuff.Add((byte)'\n');
				}

				// An empty buffer means a blank line or end of stream, which both return an empty
				// string.
				if (receiveBuff.Count > 0)
				{
					return enc.GetString((byte[])receiveBuff.ToArray(typeof(byte)));
				}
			}
			return string.Empty;
		}

		/// <summary>
		/// 受信データを読み込みます。
		/// </summary>
		/// <param name="size"></param>
		/// <returns>受信データ - 0x0Aで終了。</returns>
		protected string ReadString(int size)
		{
			if (size > 0)
			{
				// Fewer than size bytes come back at end of stream, and a null result (no bytes
				// read) gives an empty string.
				byte[] receiveBuff = ReadByte(size);
				Encoding enc = Encoding.GetEncoding("utf-8");

				if (receiveBuff != null)
				{
					//0x0Aで終わっていなかったら0x0Aでとじる
					if (receiveBuff[receiveBuff.Length - 1] != '\n')
					{
						Array.Resize(ref receiveBuff, receiveBuff.Length + 1);
						receiveBuff[receiveBuff.Length - 1] = (byte)'\n';
					}

					return enc.GetString(receiveBuff);
				}
			}
			return string.Empty;
		}

		/// <summary>
		/// 受信データを読み込みます。
		/// </summary>
		/// <returns></returns>
		protected string ReadAllString()
		{
			byte[] receiveBuff = ReadAll();
			Encoding enc = Encoding.GetEncoding("utf-8");

			if (receiveBuff != null)
			{
				//0x0Aで終わっていなかったら0x0Aでとじる
				if (receiveBuff[receiveBuff.Length - 1] != '\n')
				{
					Array.Resize(ref receiveBuff, receiveBuff.Length + 1);
					receiveBuff[receiveBuff.Length - 1] = (byte)'\n';
				}

				return enc.GetString(receiveBuff);
			}
			return string.Empty;
		}

		/// <summary>
		/// 受信データを読み込みます。
		/// </summary>
		/// <param name="size"></param>
		/// <returns></returns>
		protected byte[] ReadByte(int size)
		{
			if (responseStream != null && size > 0)
			{
				byte[] pictureData = new byte[size];
				byte[] buff = new byte[size];
				Array.Clear(pictureData, 0, size);
				int bytesRead = 0;
				int offset = 0;

				// Loops because Read may return fewer bytes than asked; each pass reads into a
				// buffer sized to the space left and copies it at offset. For example, with size
				// 1024, reads of 600 and then 424 fill it in two passes, while reads of 600 and
				// then 0 stop with offset 600.
				do
				{
					Array.Clear(buff, 0, size - offset);
					bytesRead = responseStream.Read(buff, 0, size - offset);
					// buff is exactly size - offset bytes long, so copying it whole at offset
					// never runs past the end, and its unread tail is zeros.
					buff.CopyTo(pictureData, offset);
					offset += bytesRead;
					buff = new byte[size - offset];

				} while (bytesRead > 0 && offset < size);

				// Trims the array to the bytes actually read; zero bytes means end of stream and
				// gives null.
				Array.Resize(ref pictureData, offset);

				if (offset <= 0)
				{
					return null;
				}
				else
				{
					return pictureData;
				}
			}
			return null;
		}

		/// <summary>
		/// すべてのデータを受信
		/// </summary>
		/// <returns></returns>
		protected byte[] ReadAll()
		{
			byte[] receiveBuff = null;
			byte[] readBuff = null;
			int offset = 0;

			//EOF受信
			while ((readBuff = ReadByte(1024)) != null)
			{
				// Grows the array by each chunk's length. It stays null for an empty body, which
				// ReadAllString turns into an empty string.
				Array.Resize(ref receiveBuff, ((receiveBuff == null) ? 0 : receiveBuff.Length) + readBuff.Length);
				readBuff.CopyTo(receiveBuff, offset);
				offset += readBuff.Length;
			}
			return receiveBuff;
		}
	}
}

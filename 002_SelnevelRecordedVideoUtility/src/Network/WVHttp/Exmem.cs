/*
 * Drives the camera's exmem.cgi commands for its internal memory: lock, unlock, acknowledge, list
 * stored files, fetch one file as JPEG bytes, and delete by ID or by date range. Each command is a
 * relative URI formatted with the session ID. Most commands go through DoConnect, which connects,
 * reads the whole reply as text or bytes into a CommandData, and always disconnects; GetFileList
 * reads its streamed list itself. ExmemResponce parses reply lines of the form 'result=NNN' into
 * ResponceCode values, which Lock and GetErrorCode map onto the public ErrorCode.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;

using Selnevel.Common;
using Selnevel.Common.NetWork;
using Selnevel.RecordedVideoUtility.Tool;

namespace Selnevel.RecordedVideoUtility.Network.WVHttp
{
    public class Exmem : HttpProtocol
    {
        /// <summary>
        /// Lock returns CODE_NORMAL, 204, 205, 400 or 501, and GetFileList returns CODE_NORMAL, 204
        /// or 301. These numbers are this class's own codes, separate from the ResponceCode values
        /// found in camera replies.
        /// </summary>
        public enum ErrorCode
        {
            /// <summary>
            /// 正常
            /// </summary>
            CODE_NORMAL = 0,
            /// <summary>
            /// HWIDエラー
            /// </summary>
            CODE_ERROR_HWID = 1,
            /// <summary>
            /// カメラビジー
            /// </summary>
            CODE_ERROR_204 = 204,
            /// <summary>
            /// リザーブペンディングロックエラー
            /// </summary>
            CODE_ERROR_205 = 205,
            /// <summary>
            /// SDカードマウントエラー
            /// </summary>
            CODE_ERROR_301 = 301,
            /// <summary>
            /// リクエストパラメータエラー
            /// </summary>
            CODE_ERROR_400 = 400,
            /// <summary>
            /// サーバー未起動
            /// </summary>
            CODE_ERROR_501 = 501
        }

        #region const variable

        /// <summary>
        /// exmem lockのURIに使われている文字列
        /// </summary>
        private const string URI_WVHTTP_EXMEM_LOCK = "-wvhttp-01-/exmem.cgi?command=lock&timeout=60&s={0}";
        /// <summary>
        /// Each template takes the session ID. ENUM_DATE also takes start and end stamps for
        /// {1}:{2}, DATA takes the image ID before the session, and RPDEL stops at 'type=' so
        /// DeleteFile appends the selector and its arguments.
        /// </summary>
        private const string URI_WVHTTP_EXMEM_UNLOCK = "-wvhttp-01-/exmem.cgi?command=unlock&s={0}";
        private const string URI_WVHTTP_EXMEM_ENUM = "-wvhttp-01-/exmem.cgi?command=enum&s={0}";
        private const string URI_WVHTTP_EXMEM_ENUM_DATE = "-wvhttp-01-/exmem.cgi?command=enum&s={0}&date={1}:{2}";
        private const string URI_WVHTTP_EXMEM_ACK = "-wvhttp-01-/exmem.cgi?command=ack&s={0}";
        private const string URI_WVHTTP_EXMEM_DATA = "-wvhttp-01-/exmem.cgi?command=data&iid={0}&s={1}";
        private const string URI_WVHTTP_EXMEM_RPDEL = "-wvhttp-01-/exmem.cgi?command=rpdel&type="; //Recorded Picture Delete

        #endregion // const variable

        public Exmem(ConnectionData connectData)
            : base(connectData)
        {
            
        }

        #region public methods

        /// <summary>
        /// カメラ内部メモリをロックする
        /// </summary>
        public ErrorCode Lock(string sessionID, RequestSettings requestSetting)
        {
            CommandData data = new CommandData(ResponseReadType.STRING,
                string.Format(URI_WVHTTP_EXMEM_LOCK, sessionID), requestSetting);

            string[] resultCodes = null;
            ExmemResponce.ResponceCode code;

            try
            {
                DoConnect(ref data);
				
				// The first line reading result=100 gives CODE_NORMAL, and the first reading
				// result=201 gives CODE_ERROR_204. Other lines are skipped, and when none match
				// the method ends at CODE_ERROR_205. A null result makes the Split call throw,
				// which the general catch below also turns into CODE_ERROR_205.
				resultCodes = (data.ResponseResult as string).Split(new char[] { '\n' });
				foreach (string line in resultCodes)
				{
					code = ExmemResponce.GetResponceCode(line);
					if (code == ExmemResponce.ResponceCode.CODE_NORMAL)
					{
						return ErrorCode.CODE_NORMAL;
					}
					else if (code == ExmemResponce.ResponceCode.CODE_LOCKED)
					{
						return ErrorCode.CODE_ERROR_204;
					}
				}
			}
			catch (WebException ex)
			{
				// Responses with status 401 or 407 are rethrown to the caller. Every other
				// WebException is turned into a code.
				if (ex.Response is HttpWebResponse)
				{
					switch (((HttpWebResponse)ex.Response).StatusCode)
					{
						case HttpStatusCode.ProxyAuthenticationRequired:
						case HttpStatusCode.Unauthorized:
							throw ex;
						case HttpStatusCode.OK:
							if (ex.Message.StartsWith("Livescope-Status:"))
							{
								// The prefix being tested is 17 characters long, so this takes the
								// three characters after it: a message beginning with that prefix
								// and 508 yields '508', which maps to CODE_ERROR_501 just as 501
								// does. Any other WebException ends at CODE_ERROR_400.
								string errorCode = ex.Message.Substring(17, 3);
								if (errorCode == "501" || errorCode == "508")
								{
									return ErrorCode.CODE_ERROR_501;
								}
							}
							break;
						default:
							break;
					}
				}

				return ErrorCode.CODE_ERROR_400;
			}
			catch (Exception) { }

			return ErrorCode.CODE_ERROR_205;
			
        }

        /// <summary>
        /// Returns true on every path. An empty session ID skips the request, and any failure while
        /// unlocking is swallowed, so the result says nothing about the camera's reply.
        /// </summary>
        public bool Unlock(string sessionID, RequestSettings requestSetting)
        {
            if (string.IsNullOrEmpty(sessionID))
            {
                return true;
            }

            CommandData data = new CommandData(ResponseReadType.STRING,
                string.Format(URI_WVHTTP_EXMEM_UNLOCK, sessionID), requestSetting);

            try
            {
                DoConnect(ref data);
            }
            catch (Exception) { }

            return true;
        }

        /// <summary>
        /// Returns true only when some reply line is result=100. An empty session ID, a swallowed
        /// exception or a reply with no content returns false.
        /// </summary>
        public bool Ack(string sessionID, RequestSettings requestSetting)
        {
            if (string.IsNullOrEmpty(sessionID))
            {
                return false;
            }

            CommandData data = new CommandData(ResponseReadType.STRING,
                string.Format(URI_WVHTTP_EXMEM_ACK, sessionID), requestSetting);

            try
            {
                DoConnect(ref data);
            }
            catch { }

            if (data.ResponseResult == null)
            {
                return false;
            }

            string[] resultCodes = (data.ResponseResult as string).Split(new char[] { '\n' });
            foreach (string line in resultCodes)
            {
                if (ExmemResponce.GetResponceCode(line) == ExmemResponce.ResponceCode.CODE_NORMAL)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Lists stored file names. The date filter applies only when both startDate and endDate
        /// are given; a single bound falls back to the unfiltered enum command. Whenever the
        /// returned code is not CODE_NORMAL, the out list is null, because the finally block sets
        /// it before the caller sees it.
        /// </summary>
        public ErrorCode GetFileList(out List<string> resultList, string sessionID,
            RequestSettings requestSetting, DateTime? startDate = null, DateTime? endDate = null,
            BackgroundWorker worker = null)
        {
            resultList = new List<string>();
            ErrorCode ret = ErrorCode.CODE_NORMAL;

            try
            {
                string URI = string.Empty;
                if (startDate != null && endDate != null)
                {
                    string start = startDate == null ? string.Empty : UtilFunction.DateTimeToString((DateTime)startDate, "yyyyMMddHHmmss");
                    string end = endDate == null ? string.Empty : UtilFunction.DateTimeToString((DateTime)endDate, "yyyyMMddHHmmss");
                    URI = string.Format(URI_WVHTTP_EXMEM_ENUM_DATE, sessionID, start, end);
                }
                else
                {
                    URI = string.Format(URI_WVHTTP_EXMEM_ENUM, sessionID);
                }

                if (Connect(URI, requestSetting == null ? new RequestSettings() : requestSetting))
                {
                    string contentType = GetResponseHeader("Content-Type");

                    if (contentType.StartsWith("multipart/x-mixed-replace", StringComparison.OrdinalIgnoreCase))
                    {
                        string boundary = contentType.Replace("multipart/x-mixed-replace;boundary=", string.Empty);
                        string line = string.Empty;
                        while (worker == null || worker.CancellationPending == false)
                        {
                            // The flag stays false until the current part's first line has been
                            // checked. That first line is consumed as the status and never added
                            // as a name.
                            bool status = false;
                            // Blank lines between parts are skipped. A stream closed without its
                            // closing boundary ends the loop at the end of the response.
                            if (string.IsNullOrEmpty(line = ReadLine()))
                            {
                                if (IsEndOfStream)
                                {
                                    break;
                                }
                                continue;
                            }
                            else
                            {
                                // A line other than '--' plus the boundary, such as the closing
                                // marker, ends the listing with what has been gathered so far.
                                if (line.CompareTo("--" + boundary) != 0)
                                {
                                    break;
                                }
                                string responceLine;
                                int contentLength = -1;
                                while (string.IsNullOrEmpty(responceLine = ReadLine()) == false)
                                {
                                    if (responceLine.StartsWith("Content-Length: "))
                                    {
                                        contentLength = int.Parse(responceLine.Replace("Content-Length: ", ""));
                                    }
                                }
                                if (contentLength <= 0)
                                {
                                    break;
                                }

                                int resultCount = 0;
                                foreach (string data in ReadString(contentLength).Split(new char[] { '\r', '\n' },
                                    StringSplitOptions.RemoveEmptyEntries))
                                {
                                    if (status == false)
                                    {
                                        // GetErrorCode counts any line that is not a 201, 304 or
                                        // 310 result as normal, so a first line without the
                                        // result= prefix is still consumed as the status. A
                                        // non-normal status returns at once, and finally then
                                        // nulls the list.
                                        if ((ret = GetErrorCode(data)) != ErrorCode.CODE_NORMAL)
                                        {
                                            return ret;
                                        }
                                        status = true;
                                    }
                                    else
                                    {
                                        // A name equal to the last one stored is skipped, even
                                        // across parts: the lines a, a, b, b after the status add
                                        // a and b and report 2.
                                        if (resultList.Count == 0 || resultList[resultList.Count - 1] != data)
                                        {
                                            resultList.Add(data);
                                            resultCount++;
                                        }
                                    }
                                }
                                if (worker != null)
                                {
                                    worker.ReportProgress(-1, resultCount);
                                }
                            }
                        }
                    }
                    else
                    {
                        // In the single-body form, responseLines[0] is the status and the rest are names.
                        // An empty body leaves ret normal and the list empty.
                        string responseText = ReadString(int.Parse(GetResponseHeader("Content-Length")));

                        if (!string.IsNullOrEmpty(responseText))
                        {
                            string[] responseLines = responseText.Split(new char[] { '\r', '\n' },
                                StringSplitOptions.RemoveEmptyEntries);

                            int resultCount = 0;
                            // Only a normal status on the first line lets the remaining lines
                            // through. Unlike the multipart path, those lines are added without
                            // the duplicate check.
                            if ((ret = GetErrorCode(responseLines[0])) == ErrorCode.CODE_NORMAL)
                            {
                                for (int i = 1; i < responseLines.Length; ++i)
                                {
                                    resultList.Add(responseLines[i]);
                                    resultCount++;
                                }
                                if (worker != null)
                                {
                                    worker.ReportProgress(-1, resultCount);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Callers therefore get a null list for every error code.
                if (ret != ErrorCode.CODE_NORMAL)
                {
                    resultList = null;
                }
                Disconnect();
            }

            return ret;
        }

        /// <summary>
        /// Replies 304 and 310 become CODE_ERROR_301, and 201 becomes CODE_ERROR_204. Every other
        /// value, including 308 and CODE_NONE, counts as normal.
        /// </summary>
        private ErrorCode GetErrorCode(string responseString)
        {
            ExmemResponce.ResponceCode code = ExmemResponce.GetResponceCode(responseString);

            switch (code)
            {
                case ExmemResponce.ResponceCode.CODE_NOTINSERT_SDCARD:
                case ExmemResponce.ResponceCode.CODE_NOTMOUNT_SDCARD:
                    return ErrorCode.CODE_ERROR_301;
                case ExmemResponce.ResponceCode.CODE_LOCKED:
                    return ErrorCode.CODE_ERROR_204;
            }

            return ErrorCode.CODE_NORMAL;
        }

        /// <summary>
        /// Fetches one stored file as bytes into imageData and returns true. When DoConnect reads
        /// nothing, this returns false. A non-JPEG reply comes back as text: result=321 or 410 on
        /// its first line throws a 'File Not Found' WebException, and any other first line throws
        /// 'Error Other'.
        /// </summary>
        public bool GetFile(string imageId, ref byte[] imageData, string sessionID, RequestSettings requestSetting)
        {
            CommandData data = new CommandData(ResponseReadType.BINARY,
                string.Format(URI_WVHTTP_EXMEM_DATA, imageId, sessionID), requestSetting);

            try
            {
                if (DoConnect(ref data) == false)
                {
                    if (data.ResponseResult == null)
                    {
                        return false;
                    }

                    string responseText = data.ResponseResult as string;
                    // Split always yields at least one element, so any text reply reaches the
                    // switch and throws.
                    string[] responseLines = responseText.Split(new char[] { '\n' });
                    if (responseLines.Length > 0)
                    {
                        ExmemResponce.ResponceCode code = ExmemResponce.GetResponceCode(responseLines[0]);
                        switch (code)
                        {
                            case ExmemResponce.ResponceCode.CODE_GET_JPEG_ERROR:
                            case ExmemResponce.ResponceCode.CODE_EMPTY_JPEG_IMAGE:
                                throw new WebException("Exmem : File Not Found");
                            default:
                                throw new WebException("Exmem : Error Other");
                        }
                    }
                }
                else
                {
                    // This is the only path that assigns imageData; every other path leaves the
                    // caller's array as it was.
                    imageData = data.ResponseResult as byte[];
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return true;
        }

        /// <summary>
        /// Deletes one file by ID using type=iid; for ID X and session S the path ends
        /// 'rpdel&amp;type=iid&amp;iid=X&amp;s=S'. A failed read returns false. Result=100 on the
        /// first line returns true, and any other first line throws a WebException.
        /// </summary>
        public bool DeleteFile(string imageId, string sessionID, RequestSettings requestSetting)
        {
            CommandData data = new CommandData(ResponseReadType.STRING,
                URI_WVHTTP_EXMEM_RPDEL + @"iid&iid=" + imageId + @"&s=" + sessionID, requestSetting);

            try
            {
                if (DoConnect(ref data) == false)
                {
                    return false;
                }

                string responseText = data.ResponseResult as string;
                string[] responseLines = responseText.Split(new char[] { '\n' });
                if (responseLines.Length > 0)
                {
                    if (ExmemResponce.GetResponceCode(responseLines[0]) == ExmemResponce.ResponceCode.CODE_NORMAL)
                    {
                        return true;
                    }
                    else
                    {
                        throw new WebException("Exmem : Error Other");
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return false;
        }

        /// <summary>
        /// Works like the ID form, but deletes a range sent after type=date as the start and end
        /// yyyyMMddHHmmss stamps joined by a colon.
        /// </summary>
        public bool DeleteFile(DateTime startTime, DateTime endTime, string sessionID, RequestSettings requestSetting)
        {
            CommandData data = new CommandData(ResponseReadType.STRING,
                URI_WVHTTP_EXMEM_RPDEL + @"date&date=" + UtilFunction.DateTimeToString(startTime, "yyyyMMddHHmmss") + @":" + UtilFunction.DateTimeToString(endTime, "yyyyMMddHHmmss") + @"&s=" + sessionID, requestSetting);

            try
            {
                if (DoConnect(ref data) == false)
                {
                    return false;
                }

                string responseText = data.ResponseResult as string;
                string[] responseLines = responseText.Split(new char[] { '\n' });
                if (responseLines.Length > 0)
                {
                    if (ExmemResponce.GetResponceCode(responseLines[0]) == ExmemResponce.ResponceCode.CODE_NORMAL)
                    {
                        return true;
                    }
                    else
                    {
                        throw new WebException("Exmem : Error Other");
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return false;
        }
        
        #endregion

        /// <summary>
        /// Runs one command and stores its reply in command.ResponseResult. A STRING command stores
        /// text. A BINARY command stores bytes when the reply is image/jpeg, and otherwise stores
        /// text and returns false so GetFile can read the error line. In all other cases the result
        /// is true exactly when something was read; a failed Connect leaves it null. Disconnect
        /// always runs, and exceptions propagate.
        /// </summary>
        private bool DoConnect(ref CommandData command)
        {
            try
            {
                if (Connect(command.ConnetionString, command.RequestSettings == null ? new RequestSettings() : command.RequestSettings))
                {
                    if (command.Type == ResponseReadType.STRING)
                    {
                        command.ResponseResult = ReadAllString();
                    }
                    else if (command.Type == ResponseReadType.BINARY)
                    {
                        // The comparison is exact, so a content type with parameters appended is
                        // read as text.
                        if (httpWebResponse.ContentType != "image/jpeg")
                        {
                            command.ResponseResult = ReadAllString();
                            return false;
                        }
                        command.ResponseResult = ReadAll();
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                Disconnect();
            }

            if (command.ResponseResult == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Carries one request into DoConnect and its reply back out. ResponseResult starts null
        /// and becomes a string or a byte[] depending on Type and on the reply's content type.
        /// </summary>
        private class CommandData
        {
            public ResponseReadType Type { get; set; }
            public string ConnetionString { get; set; }
            public RequestSettings RequestSettings { get; set; }
            public object ResponseResult { get; set; }

            public CommandData(ResponseReadType type, string connectionString, RequestSettings reqSettings)
            {
                this.Type = type;
                this.ConnetionString = connectionString;
                this.RequestSettings = reqSettings;
                this.ResponseResult = null;
            }
        }

        private enum ResponseReadType
        {
            BINARY,
            STRING,
        }

        private class ExmemResponce
        {
            /// <summary>
            /// 返答形式
            /// </summary>
            public enum ResponceCode
            {
                CODE_NONE = 0,
                CODE_NORMAL = 100,
                CODE_LOCKED = 201,
                CODE_NOTINSERT_SDCARD = 304,
                CODE_WRITE_PROTECTED = 308,
                CODE_NOTMOUNT_SDCARD = 310,
                CODE_GET_JPEG_ERROR = 321,
                CODE_EMPTY_JPEG_IMAGE = 410
            }

            private const string RESULT_PREFIX = "result=";

            /// <summary>
            /// Parses a 'result=NNN' line into a ResponceCode: 'result=201' gives CODE_LOCKED.
            /// Null, empty, unprefixed or non-numeric lines give CODE_NONE. A number outside the
            /// enum, such as 999, is still cast and matches no named code.
            /// </summary>
            public static ResponceCode GetResponceCode(string line)
            {
                if (!string.IsNullOrEmpty(line))
                {
                    if (line.StartsWith(RESULT_PREFIX))
                    {
                        try
                        {
                            return (ResponceCode)int.Parse(line.Substring(RESULT_PREFIX.Length));
                        }
                        catch { }
                    }
                }

                return ResponceCode.CODE_NONE;
            }
        }
    }
}

/*
 * Fetches a list of file names from the server's ExFileList command and returns one entry per
 * non-empty reply line. GetCommandString turns an ExFileParameter into the request path, and
 * GetList connects with it. GetList then reads either a multipart/x-mixed-replace stream of parts
 * or a single body sized by Content-Length, appending names in arrival order. An optional
 * BackgroundWorker can stop the read and receives a count per batch. Disconnect runs in a finally
 * block whatever happens after the connect attempt.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using Selnevel.Common;
using Selnevel.Common.NetWork;
using Selnevel.RecordedVideoUtility.Tool;

namespace Selnevel.RecordedVideoUtility.Network.WVData
{
    /// <summary>
    /// -wvdata-/ExFileList?type={U,M,O}
    /// </summary>
    public class ExFileList : HttpProtocol
    {
        public ExFileList(ConnectionData connectData)
            : base(connectData)
        {
            
        }

        /// <summary>
        /// Returns null when no command can be built, an empty list when Connect fails, and
        /// otherwise every non-empty reply line. Reading and parsing exceptions reach the caller. A
        /// worker that is passed must allow progress reports, since each batch calls ReportProgress
        /// with -1 and the batch size.
        /// </summary>
        public List<string> GetList(ExFileParameter parameter, RequestSettings requestSetting, BackgroundWorker worker = null)
        {
            string connetionString = GetCommandString(parameter);
            if (string.IsNullOrEmpty(connetionString))
            {
                // Null tells the caller the request could not be built, unlike the empty list
                // returned for a failed connection.
                return null;
            }

            RequestSettings reqSettings = requestSetting != null ? requestSetting : new RequestSettings();
            List<string> fileList = new List<string>();

            try
            {
                if (Connect(connetionString, reqSettings) == false)
                {
                    return fileList;
                }

                string contentType = GetResponseHeader("Content-Type");

                if (contentType.StartsWith("multipart/x-mixed-replace", StringComparison.OrdinalIgnoreCase))
                {
                    // The boundary is whatever remains after removing this exact prefix: a header
                    // of 'multipart/x-mixed-replace;boundary=abc' gives 'abc', and each part must
                    // then open with the line '--abc'.
                    string boundary = contentType.Replace("multipart/x-mixed-replace;boundary=", string.Empty);
                    string line = string.Empty;
                    while (worker == null || worker.CancellationPending == false)
                    {
                        // Blank lines between parts are skipped; this loop ends only on a
                        // non-matching line, a part without a positive Content-Length,
                        // cancellation or the end of the response.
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
                            // Any other line, including a closing '--abc--', ends the read and
                            // keeps the names gathered so far.
                            if (line.CompareTo("--" + boundary) != 0)
                            {
                                break;
                            }
                            string responceLine;
                            int contentLength = -1;
                            // Part headers run up to the first blank line. Only Content-Length is
                            // used, and a value that is not an integer throws out of GetList.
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
                            // Splitting on CR and LF with empty entries removed turns 'a\r\nb\r\n'
                            // into the two names a and b.
                            string[] result = ReadString(contentLength)
                                .Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                            fileList.AddRange(result);

                            if (worker != null)
                            {
                                worker.ReportProgress(-1, result.Length);
                            }
                        }
                    }
                }
                else
                {
                    string[] result = ReadString(int.Parse(GetResponseHeader("Content-Length")))
                        .Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                    fileList.AddRange(result);

                    if (worker != null)
                    {
                        worker.ReportProgress(-1, result.Length);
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
            
            return fileList;
        }

        /// <summary>
        /// Builds the relative request path, or an empty string for a null parameter or type Other.
        /// The enum name becomes the type value. A date filter is added when either bound is set:
        /// with only fromDate set, the path gets '&amp;date=', then fromDate's yyyyMMddHHmmss
        /// stamp, then a colon with nothing after it.
        /// </summary>
        private string GetCommandString(ExFileParameter parameter)
        {
            string command = string.Empty;

            if (parameter == null || parameter.type == ExFileParameter.ExFileType.Other)
            {
                return command;
            }

            command = string.Format("-wvdata-/ExFileList?type={0}", parameter.type.ToString());
            if (parameter.fromDate != ExFileParameter.NULL_DATETIME || parameter.toDate != ExFileParameter.NULL_DATETIME)
            {
                command += string.Format("&date={0}:{1}",
                    parameter.fromDate != ExFileParameter.NULL_DATETIME ? UtilFunction.DateTimeToString(parameter.fromDate, "yyyyMMddHHmmss") : string.Empty,
                    parameter.toDate != ExFileParameter.NULL_DATETIME ? UtilFunction.DateTimeToString(parameter.toDate, "yyyyMMddHHmmss") : string.Empty);
            }

            return command;
        }
    }
}

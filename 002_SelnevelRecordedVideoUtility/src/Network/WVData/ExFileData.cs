/*
 * Downloads recorded files from the camera with a -wvdata-/ExFileData request that selects files
 * either by a list of IDs or by file type and date range. Both public GetFile overloads fill an
 * ExFileParameter and call the private GetFile, which builds the command, connects, and reads
 * either one whole file or a multipart/x-mixed-replace stream of parts. Each file goes to the
 * caller's callback when one is given, and otherwise to the output list. For H264 with a first
 * file ID, that file is first fetched on its own connection to read its video start time, and
 * stream parts are dropped until one with the same start time arrives.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Selnevel.Common.NetWork;
using Selnevel.Common.Tools;
using Selnevel.RecordedVideoUtility.Data;
using Selnevel.RecordedVideoUtility.Tool;

namespace Selnevel.RecordedVideoUtility.Network.WVData
{
    public class ExFileData : HttpProtocol
    {
        /// <summary>
        /// When passed to GetFile, each downloaded file is handed to this callback instead of being
        /// added to the output list.
        /// </summary>
        public delegate void GetRecordedFileDataDelegate(byte[] recordedFileData);

        public ExFileData(ConnectionData connectData)
            : base(connectData)
        {
        }

        /// <summary>
        /// Fetches files by ID; the file count is kept in a local and discarded, so callers see
        /// only the list and the return value.
        /// </summary>
        public bool GetFile(BaseMovieData.CodecType codecType, List<string> idList, ref List<byte[]> recordFileDataList, GetRecordedFileDataDelegate getRecordedFileData, RequestSettings requestSetting, BackgroundWorker worker = null)
        {
            ExFileParameter exFileParameter = new ExFileParameter();
            exFileParameter.idList = idList;
            int recordFileDataCount = 0;
            return GetFile(codecType, exFileParameter, ref recordFileDataList, getRecordedFileData, ref recordFileDataCount, requestSetting, worker);
        }

        /// <summary>
        /// Fetches files of one type between fromDate and toDate; firstFileID has an effect only
        /// when codecType is H264.
        /// </summary>
        public bool GetFile(BaseMovieData.CodecType codecType, ExFileParameter.ExFileType type, DateTime fromDate, DateTime toDate, string firstFileID, ref List<byte[]> recordFileDataList, GetRecordedFileDataDelegate getRecordedFileData, ref int recordedFileDataCount, RequestSettings requestSetting, BackgroundWorker worker = null)
        {
            ExFileParameter exFileParameter = new ExFileParameter();
            exFileParameter.type = type;
            exFileParameter.fromDate = fromDate;
            exFileParameter.toDate = toDate;
            exFileParameter.firstFileID = firstFileID;
            return GetFile(codecType, exFileParameter, ref recordFileDataList, getRecordedFileData, ref recordedFileDataCount, requestSetting, worker);
        }

        /// <summary>
        /// Returns false for an empty command, a wrong Content-Type, an empty body, a first file
        /// that cannot be parsed or a short part read. It returns true otherwise, including when
        /// the stream stops early or is cancelled. Exceptions are rethrown after Disconnect runs.
        /// </summary>
        private bool GetFile(BaseMovieData.CodecType codecType, ExFileParameter parameter, ref List<byte[]> recordFileDataList, GetRecordedFileDataDelegate getRecordedFileData, ref int recordedFileDataCount, RequestSettings requestSetting, BackgroundWorker worker = null)
        {
            // The outputs are reset before any request, so on every return the caller's list and
            // count describe only this call.
            recordFileDataList = new List<byte[]>();
            recordedFileDataCount = 0;
            try
            {
                string commandString = GetCommandString(parameter);
                // A parameter with no ID list and a type of 0 produces no command, so nothing is
                // requested.
                if (string.IsNullOrEmpty(commandString))
                {
                    return false;
                }
                // isKeepingFiles decides whether each stream part is delivered; it starts true and
                // is cleared only after the first file's start time is known.
                bool isKeepingFiles = true;
                H264DataExtractor firstFileExtractor = null;
                if (codecType == BaseMovieData.CodecType.H264 && !string.IsNullOrEmpty(parameter.firstFileID))
                {
                    ExFileParameter exFileParameter = new ExFileParameter();
                    exFileParameter.idList = new List<string>();
                    exFileParameter.idList.Add(parameter.firstFileID);
                    try
                    {
                        if (Connect(GetCommandString(exFileParameter), (requestSetting != null) ? requestSetting : new RequestSettings()))
                        {
                            string responseHeader = GetResponseHeader("Content-Type");
                            // This block runs only for H264, so the JPEG alternative can never
                            // match here and only application/octet_stream is accepted.
                            if ((!responseHeader.Equals("image/jpeg", StringComparison.OrdinalIgnoreCase) || codecType != BaseMovieData.CodecType.JPEG) && (!responseHeader.Equals("application/octet_stream", StringComparison.OrdinalIgnoreCase) || codecType != BaseMovieData.CodecType.H264))
                            {
                                return false;
                            }
                            byte[] src = ReadAll();
                            if (src == null || src.Length == 0)
                            {
                                return false;
                            }
                            firstFileExtractor = new H264DataExtractor();
                            if (!firstFileExtractor.AnalyzeMoov(src))
                            {
                                return false;
                            }
                            // Skipping starts only if the first file was found. If Connect fails,
                            // isKeepingFiles stays true and every file is kept.
                            isKeepingFiles = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                    finally
                    {
                        // The first-file connection is closed here, before the main request calls
                        // Connect on this object again.
                        Disconnect();
                    }
                }
                if (Connect(commandString, (requestSetting != null) ? requestSetting : new RequestSettings()))
                {
                    string responseHeader = GetResponseHeader("Content-Type");
                    // A multipart reply carries several files; any other Content-Type is read
                    // below as a single file.
                    if (responseHeader.StartsWith("multipart/x-mixed-replace", StringComparison.OrdinalIgnoreCase))
                    {
                        // For a header of multipart/x-mixed-replace;boundary=abc, boundary becomes
                        // abc, each part starts at the line --abc and the stream ends at --abc--.
                        string boundary = responseHeader.Replace("multipart/x-mixed-replace;boundary=", string.Empty);
                        string line = string.Empty;
                        while (true)
                        {
                            if (worker != null && worker.CancellationPending)
                            {
                                break;
                            }
                            // Blank lines between parts are skipped. A stream that never sends the
                            // closing boundary ends the loop when the connection ends.
                            if (string.IsNullOrEmpty(line = ReadLine()))
                            {
                                if (IsEndOfStream)
                                {
                                    break;
                                }
                                continue;
                            }
                            if (line.CompareTo("--" + boundary + "--") == 0)
                            {
                                break;
                            }
                            if (line.CompareTo("--" + boundary) == 0)
                            {
                                string partContentType = string.Empty;
                                string contentLength = string.Empty;
                                int partLength;
                                // Part headers run up to the first empty line; only Content-Type
                                // and Content-Length are kept, and a later duplicate replaces an
                                // earlier one.
                                while (!string.IsNullOrEmpty(line = ReadLine()))
                                {
                                    if (line.StartsWith("Content-Type: ", StringComparison.OrdinalIgnoreCase))
                                    {
                                        partContentType = line;
                                    }
                                    else if (line.StartsWith("Content-Length: ", StringComparison.OrdinalIgnoreCase))
                                    {
                                        contentLength = line;
                                    }
                                }
                                // A part whose type does not match codecType, or whose length is
                                // missing, zero or not a number, ends the loop; the method then
                                // returns true with the files read so far.
                                if (((!partContentType.EndsWith("image/jpeg", StringComparison.OrdinalIgnoreCase) || codecType != BaseMovieData.CodecType.JPEG) && (!partContentType.EndsWith("application/octet_stream", StringComparison.OrdinalIgnoreCase) || codecType != BaseMovieData.CodecType.H264)) || (partLength = GetContentLengthByMulchPart(contentLength)) <= 0)
                                {
                                    break;
                                }
                                byte[] fileData = ReadByte(partLength);
                                // A short read means the stream was cut inside a part, so the call
                                // fails; files already passed to the callback stay delivered.
                                if (fileData == null || fileData.Length != partLength)
                                {
                                    return false;
                                }
                                // While skipping, each part is parsed only to compare its video
                                // start time with the first file's.
                                if (!isKeepingFiles)
                                {
                                    H264DataExtractor partExtractor = new H264DataExtractor();
                                    if (!partExtractor.AnalyzeMoov(fileData))
                                    {
                                        return false;
                                    }
                                    // Once a match is found, isKeepingFiles stays true, so that file
                                    // and all later ones are kept.
                                    if (partExtractor.VideoStartTime == firstFileExtractor.VideoStartTime)
                                    {
                                        isKeepingFiles = true;
                                    }
                                }
                                if (isKeepingFiles)
                                {
                                    if (getRecordedFileData != null)
                                    {
                                        getRecordedFileData(fileData);
                                    }
                                    else
                                    {
                                        recordFileDataList.Add(fileData);
                                    }
                                    recordedFileDataCount++;
                                }
                                fileData = null;
                            }
                        }
                    }
                    else
                    {
                        // For a single-file reply the whole Content-Type must equal image/jpeg for
                        // JPEG or application/octet_stream for H264, ignoring case.
                        if ((!responseHeader.Equals("image/jpeg", StringComparison.OrdinalIgnoreCase) || codecType != BaseMovieData.CodecType.JPEG) && (!responseHeader.Equals("application/octet_stream", StringComparison.OrdinalIgnoreCase) || codecType != BaseMovieData.CodecType.H264))
                        {
                            return false;
                        }
                        byte[] fileData = ReadAll();
                        if (fileData == null || fileData.Length == 0)
                        {
                            return false;
                        }
                        if (getRecordedFileData != null)
                        {
                            getRecordedFileData(fileData);
                        }
                        else
                        {
                            recordFileDataList.Add(fileData);
                        }
                        recordedFileDataCount++;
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
            // Also reached when Connect refuses the main request, so a refused connection yields
            // true with an empty list.
            return true;
        }

        /// <summary>
        /// Parses a captured part header line: Content-Length: 1024 gives 1024, text after the
        /// prefix that is not an integer gives 0, and an empty or too short line gives -1; the
        /// caller stops on both 0 and -1. The prefix comparison here is case-sensitive.
        /// </summary>
        private int GetContentLengthByMulchPart(string contentLength)
        {
            string prefix = "Content-Length: ";
            if (contentLength.Length > prefix.Length && string.Compare(contentLength, 0, prefix, 0, prefix.Length) == 0)
            {
                int result = 0;
                int.TryParse(contentLength.Replace(prefix, ""), out result);
                return result;
            }
            return -1;
        }

        /// <summary>
        /// True only for image/jpeg with .jpg in the path, or application/octet_stream with .mov in
        /// the path; both tests are case-sensitive, and the extension may appear anywhere in the
        /// path.
        /// </summary>
        private bool FileTypeCheck(string contentType, string dstPath)
        {
            if (contentType.Equals("image/jpeg") && dstPath.IndexOf(".jpg") >= 0)
            {
                return true;
            }
            if (contentType.Equals("application/octet_stream") && dstPath.IndexOf(".mov") >= 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// IDs take priority over type: IDs a and b give -wvdata-/ExFileData?ID=a:b, and an empty
        /// list gives ID= with nothing after it. For a type, the enum name is sent, and a date pair
        /// is added when either end is set; an end equal to NULL_DATETIME is left empty beside the
        /// colon, and a set end is written as yyyyMMddHHmmss.
        /// </summary>
        private string GetCommandString(ExFileParameter parameter)
        {
            string command = string.Empty;
            if (parameter != null)
            {
                if (parameter.idList != null)
                {
                    command = string.Format("-wvdata-/ExFileData?ID={0}", string.Join(":", parameter.idList.ToArray()));
                }
                else if (parameter.type != 0)
                {
                    command = string.Format("-wvdata-/ExFileData?type={0}", parameter.type.ToString());
                    if (parameter.fromDate != ExFileParameter.NULL_DATETIME || parameter.toDate != ExFileParameter.NULL_DATETIME)
                    {
                        command += string.Format("&date={0}:{1}", (parameter.fromDate != ExFileParameter.NULL_DATETIME) ? UtilFunction.DateTimeToString(parameter.fromDate, "yyyyMMddHHmmss") : string.Empty, (parameter.toDate != ExFileParameter.NULL_DATETIME) ? UtilFunction.DateTimeToString(parameter.toDate, "yyyyMMddHHmmss") : string.Empty);
                    }
                }
            }
            return command;
        }
    }
}

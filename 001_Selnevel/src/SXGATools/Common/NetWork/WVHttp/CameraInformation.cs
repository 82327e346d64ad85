/*
 * Requests camera status with the info.cgi command on a BackgroundWorker, either as one response
 * or as a multipart stream that keeps delivering parts until cancelled or closed. Each received
 * part replaces the timestamp and text kept in lastContents. Subscribers are told through
 * CameraInformationCompleted and, for streams, also get the raw part text through
 * CameraInformationForRawStreamCompleted. Callers then read named values from that last text with
 * GetLastCameraInformation or its array form, which also report whether this client or another one
 * holds the value, and ChangeTypeFromString converts each value. A new request is refused while
 * one is still running on the same instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;

namespace Selnevel.Common.NetWork.WVHttp
{
    public class CameraInformation : HttpProtocol
    {
        public enum CameraInformationType { None = 0, Stream };
        public enum CameraOperator { Unknown = 0, Me = 1, AnotherClient = 2 };

        /// <summary>
        /// Copies the session ID and the item array so the worker thread works with the values as
        /// they were at start, even if the caller later changes its array.
        /// </summary>
        private class RequestInfo
        {
            public string SessionID { get; set; }
            public string[] Item { get; set; }
            public CameraInformationType Type { get; set; }
            public int Timeout { get; set; }

            public RequestInfo(string sessionID,string[] item,CameraInformationType type,int timeout)
            {
                this.SessionID = (sessionID == null ? null : string.Copy(sessionID));
                if (item == null)
                {
                    this.Item = null;
                }
                else
                {
                    this.Item = new string[item.Length];
                    item.CopyTo(this.Item, 0);
                }
                this.Type = type;
                this.Timeout = timeout;
            }
        }

        /// <summary>
        /// The data of the most recent response part. CanSpecifyOperator becomes true once a stream
        /// with a session has delivered a second part, and it decides whether ":=" lines count as
        /// another client.
        /// </summary>
        private class Contents : ICloneable
        {
            public string Timestamp { get; set; }
            public string Information { get; set; }
            public bool CanSpecifyOperator { get; set; }

            public Contents()
            {
                this.Timestamp = string.Empty;
                this.Information = string.Empty;
                this.CanSpecifyOperator = false;
            }

            public object Clone()
            {
                Contents contents = new Contents();
                contents.Timestamp = this.Timestamp;
                contents.Information = this.Information;
                contents.CanSpecifyOperator = this.CanSpecifyOperator;
                return contents;
            }
        }

        /// <summary>
        /// Both delegates are called from the worker thread for each stream part.
        /// CameraInformationCompleted is also called once more from the completion handler when the
        /// request ends without cancel or error.
        /// </summary>
        public delegate void InfoCompletedDelegate(CameraInformation cameraInfo);
        public InfoCompletedDelegate CameraInformationCompleted;
        public delegate void InfoForRawStreamCompletedDelegate(string cameraInfo);
        public InfoForRawStreamCompletedDelegate CameraInformationForRawStreamCompleted;

        private Contents lastContents;

        public CameraInformation(ConnectionData connectionData) : base(connectionData)
        {
            this.lastContents = new Contents();
        }

        public bool StartCameraInformation(string sessionID,string[] item,CameraInformationType type,int timeout)
        {
            return this.StartCameraInformation(sessionID, item, type, timeout, null);
        }

        /// <summary>
        /// Returns false without queuing anything while a previous request on this instance is
        /// running; otherwise starts a new worker and returns at once, and results arrive through
        /// the delegates.
        /// </summary>
        public bool StartCameraInformation(string sessionID, string[] item, CameraInformationType type, int timeout, RequestSettings requestSetting)
        {
            if (backgroundWorker != null && backgroundWorker.IsBusy)
            {
                return false;
            }

            backgroundWorker = new BackgroundWorker();
            backgroundWorker.WorkerSupportsCancellation = true;

            backgroundWorker.DoWork += new DoWorkEventHandler(this.CameraInformationWorker);
            backgroundWorker.RunWorkerCompleted +=
                new RunWorkerCompletedEventHandler(this.CameraInformationWorkerCompleted);

            backgroundWorker.RunWorkerAsync(new object[] {new RequestInfo(sessionID, item, type, timeout), requestSetting});

            return true;
        }

        private void CameraInformationWorker(object sender, DoWorkEventArgs args)
        {
            object[] param = args.Argument as object[];
            RequestInfo info = param[0] as RequestInfo;
            RequestSettings settings = param[1] as RequestSettings;

            BackgroundWorker worker = (BackgroundWorker)sender;

            try
            {
                if (settings == null) settings = new RequestSettings();
                // A stream response stays open between parts, so the read timeout is set to -1,
                // the .NET value for an infinite timeout.
                if (info.Type == CameraInformationType.Stream)
                {
                    settings.ReadTimeout = -1;
                }

                if (this.Connect(this.GetCommandString(info), settings))
                {
                    if (info.Type == CameraInformationType.Stream)
                    {
                        // first is null before any boundary, true after the first one and false
                        // from the second one onward.
                        bool? first = null;

                        ArrayList readData = new ArrayList();
                        int byteCount;
                        string line;

                        while (!worker.CancellationPending)
                        {
                            byteCount = -1;

                            // Reads part header lines until the blank line that ends them; that
                            // empty line is not added to readData.
                            while (!string.IsNullOrEmpty(line = this.ReadLine()))
                            {
                                readData.Add(line);

                                // The closing boundary ends the worker normally, so the completion
                                // handler still raises CameraInformationCompleted.
                                if (line.StartsWith("--boundary--"))
                                {
                                    return;
                                }
                                else if (line.StartsWith("--boundary"))
                                {
                                    first = (first == null ? true : false);
                                    byteCount = -1;
                                    
                                    // From the second part on, and only with a session ID, lines
                                    // of the form name:=value are taken to mean another client
                                    // holds the setting.
                                    if (!first.Value && 
                                        !this.lastContents.CanSpecifyOperator && 
                                        !string.IsNullOrEmpty(info.SessionID))
                                    {
                                        this.lastContents.CanSpecifyOperator = true;
                                    }
                                }
                                else if (line.StartsWith("Content-Length: "))
                                {
                                    byteCount = int.Parse(line.Replace("Content-Length: ", ""));
                                }
                            }

                            // A part header without Content-Length gives no body size, so the
                            // stream is abandoned as a receive failure.
                            if (byteCount < 0)
                            {
                                throw new WebException("info.cgi read error", WebExceptionStatus.ReceiveFailure);
                            }

                            readData.Add(line = this.ReadLine());
                            if (line.StartsWith("timestamp="))
                            {
                                this.lastContents.Timestamp = line.Substring("timestamp=".Length);
                                // Content-Length covers the timestamp line plus its newline. For
                                // example, 100 bytes with "timestamp=1234.5" (16 characters)
                                // leaves 100 - 17 = 83 characters of information text.
                                int dataLength = byteCount - (line.Length + "\n".Length);

                                readData.Add(this.lastContents.Information = (dataLength > 0 ? this.ReadString(dataLength) : string.Empty));

                                // These delegates run on the worker thread, not on the thread that
                                // started the request.
                                if (this.CameraInformationCompleted != null)
                                {
                                    this.CameraInformationCompleted(this);
                                }
                                if ((readData.Count > 0) &&
                                    (this.CameraInformationForRawStreamCompleted != null))
                                {
                                    // The raw text is the part's header lines, the timestamp line
                                    // and the information, joined with CRLF.
                                    this.CameraInformationForRawStreamCompleted(
                                        string.Join("\r\n", (string[])readData.ToArray(typeof(string))));
                                }
                                readData.Clear();
                            }
                        }
                        // The loop only ends this way when a cancel is pending, so the result is
                        // marked cancelled.
                        args.Cancel = true;
                    }
                    else
                    {
                        // A single response is one timestamp line followed by the information text
                        // up to the end of the body; a first line without that prefix leaves
                        // lastContents unchanged.
                        string line = this.ReadLine();
                        if (line.StartsWith("timestamp="))
                        {
                            this.lastContents.Timestamp = line.Substring("timestamp=".Length);
                            this.lastContents.Information = this.ReadAllString();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // An exception while a cancel is pending, such as a read cut short by it, is
                // reported as a cancel; any other exception is rethrown and reaches the completion
                // handler as args.Error.
                if (worker.CancellationPending)
                {
                    args.Cancel = true;
                }
                else
                {
                    throw e;
                }
            }
            finally
            {
                // Disconnect runs on every exit path, including the return at the closing
                // boundary.
                this.Disconnect();
            }
        }

        /// <summary>
        /// Runs after the worker ends and raises at most one of the Cancelled, Except or
        /// CameraInformationCompleted delegates.
        /// </summary>
        private void CameraInformationWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
            if (args.Cancelled)
            {
                if (this.Cancelled != null) this.Cancelled();
            }
            else if (args.Error != null)
            {
                if (this.Except != null) this.Except(args.Error);
            }
            else
            {
                if(this.CameraInformationCompleted != null) this.CameraInformationCompleted(this);
            }
        }

        /// <summary>
        /// Builds the info.cgi request from the optional parts, then trims the final "&amp;", or
        /// the "?" when nothing was added. For example, session "abc", items "pan" and "tilt",
        /// Stream and timeout 30 give
        /// "-wvhttp-01-/info.cgi?s=abc&amp;item=pan&amp;item=tilt&amp;type=stream&amp;timeout=30".
        /// A negative timeout is left out.
        /// </summary>
        private string GetCommandString(RequestInfo info)
        {
            string commandString = "-wvhttp-01-/info.cgi?";
            if (info != null)
            {
                if (!string.IsNullOrEmpty(info.SessionID))
                {
                    commandString += "s=" + info.SessionID;
                    commandString += "&";
                }

                if (info.Item != null && info.Item.Length > 0)
                {
                    foreach (string item in info.Item)
                    {
                        commandString += "item=" + item;
                        commandString += "&";
                    }
                }

                if (info.Type == CameraInformationType.Stream)
                {
                    commandString += "type=stream";
                    commandString += "&";
                }

                if (info.Timeout >= 0)
                {
                    commandString += "timeout=" + info.Timeout.ToString();
                    commandString += "&";
                }

                if (commandString.EndsWith("?") || commandString.EndsWith("&"))
                {
                    commandString = commandString.Remove(commandString.Length-1);
                }
            }
            return commandString;
        }

        /// <summary>
        /// The camera writes a period whatever the PC's culture. Returns -1 when the timestamp
        /// does not parse.
        /// </summary>
        public double GetLastTimestampDouble()
        {
            double result;
            return Selnevel.Common.Tools.DoubleForVBAdminTools.TryParse(this.lastContents.Timestamp, out result) ? result : -1;
        }

        /// <summary>
        /// Returns the converted value of the first line that starts with parameter followed by
        /// "==" or ":=". "==" sets camOperator to Me. ":=" sets it to AnotherClient once
        /// CanSpecifyOperator is set, and to Unknown before that. For example, parameter "pan" and
        /// line "pan:=100" give 100 converted to type. When no line matches, the result is null and
        /// camOperator stays Unknown.
        /// </summary>
        public object GetLastCameraInformation(string parameter,Type type,out CameraOperator camOperator)
        {
            string[] infoLines = this.lastContents.Information.Split(new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);

            camOperator = CameraOperator.Unknown;

            foreach (string infoLine in infoLines)
            {
                if (infoLine.StartsWith(parameter))
                {
                    // Matching is by prefix, so a longer name that begins with parameter yields
                    // two other characters here and that line is skipped.
                    string infoType = infoLine.Substring(parameter.Length, 2);
                    string infoValue = null;

                    if (infoType.CompareTo("==") == 0)
                    {
                        camOperator = CameraOperator.Me;
                        infoValue = infoLine.Substring(parameter.Length + "==".Length);
                    }
                    else if (infoType.CompareTo(":=") == 0)
                    {
                        camOperator = (this.lastContents.CanSpecifyOperator ?
                                        CameraOperator.AnotherClient : CameraOperator.Unknown);
                        infoValue = infoLine.Substring(parameter.Length + ":=".Length);
                    }

                    if (infoValue != null)
                    {
                        return this.ChangeTypeFromString(infoValue, type);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Applies the rules of GetLastCameraInformation to several names in one pass over the
        /// text; when a name matches more than one line, the last line wins. Names with no match
        /// stay null with Unknown. Null or unequal-length arrays return null and set camOperators
        /// to null.
        /// </summary>
        public object[] GetLastCameraInformationArray(string[] parameters,Type[] types,out CameraOperator[] camOperators)
        {
            if (parameters == null ||
                types == null ||
                parameters.Length != types.Length)
            {
                camOperators = null;
                return null;
            }

            string[] infoLines = this.lastContents.Information.Split(new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);
            object[] retObjs = new object[parameters.Length];

            camOperators = new CameraOperator[parameters.Length];

            foreach (string infoLine in infoLines)
            {
                for (int i = 0; i < parameters.Length; i++)
                {
                    if (infoLine.StartsWith(parameters[i]))
                    {
                        string infoType = infoLine.Substring(parameters[i].Length, 2);
                        string infoValue = null;

                        if (infoType.CompareTo("==") == 0)
                        {
                            camOperators[i] = CameraOperator.Me;
                            infoValue = infoLine.Substring(parameters[i].Length + "==".Length);
                        }
                        else if (infoType.CompareTo(":=") == 0)
                        {
                            camOperators[i] = (this.lastContents.CanSpecifyOperator ?
                                                CameraOperator.AnotherClient : CameraOperator.Unknown);
                            infoValue = infoLine.Substring(parameters[i].Length + ":=".Length);
                        }

                        if (infoValue != null)
                        {
                            retObjs[i] = this.ChangeTypeFromString(infoValue, types[i]);
                        }
                    }
                }
            }
            return retObjs;
        }

        /// <summary>
        /// Converts camera text to type. bool comes from on/enabled and off/disabled, int[] from a
        /// comma list, and Rect from four colon-separated numbers. Any other type goes through its
        /// static Parse(string) method or, lacking one, Convert.ChangeType.
        /// </summary>
        private object ChangeTypeFromString(string str, Type type)
        {
            object retOjb;

            try
            {
                if (type.Equals(typeof(bool)))
                {
                    // Any other word, such as "auto", gives null rather than a guessed bool.
                    switch (str)
                    {
                        case "on":
                        case "enabled":
                            retOjb = true; break;
                        case "off":
                        case "disabled":
                            retOjb = false; break;
                        default:
                            retOjb = null; break;
                    }
                }
                else if (type.Equals(typeof(int[])))
                {
                    string[] elemStr = str.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);

                    // One or more comma-separated values, for example "30" or "1,2".
                    if (elemStr.Length > 0)
                    {
                        int[] elemInt = new int[elemStr.Length];
                        for (int i = 0; i < elemStr.Length; i++)
                        {
                            elemInt[i] = int.Parse(elemStr[i]);
                        }
                        retOjb = elemInt;
                    }
                    else
                    {
                        retOjb = null;
                    }
                }
                else if (type.Equals(typeof(System.Windows.Rect)))
                {
                    // For example, "10:20:640:480" gives a Rect at (10, 20) of size 640 by 480;
                    // any other count of parts gives null. The numbers use the same parser as the
                    // timestamp.
                    string[] elemStr = str.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries);

                    if (elemStr.Length == 4)
                    {
                        double x = Selnevel.Common.Tools.DoubleForVBAdminTools.Parse(elemStr[0]);
                        double y = Selnevel.Common.Tools.DoubleForVBAdminTools.Parse(elemStr[1]);
                        double width = Selnevel.Common.Tools.DoubleForVBAdminTools.Parse(elemStr[2]);
                        double height = Selnevel.Common.Tools.DoubleForVBAdminTools.Parse(elemStr[3]);

                        retOjb = new System.Windows.Rect(x, y, width, height);
                    }
                    else
                    {
                        retOjb = null;
                    }
                }
                else
                {
                    System.Reflection.MethodInfo method;
                    object[] argments;

                    // Parse(string) is looked up by reflection, so types such as int and double
                    // are parsed by their own method.
                    if ((method = type.GetMethod("Parse", new Type[] { typeof(string) })) != null)
                    {
                        argments = new object[1] { str };

                        retOjb = method.Invoke(null, argments);
                    }
                    else
                    {
                        retOjb = System.Convert.ChangeType(str, type);
                    }
                }
            }
            catch
            {
                // Any parse or conversion failure, including malformed numbers, yields null
                // instead of an exception.
                retOjb = null;
            }

            return retOjb;
        }
    }
}

/*
 * Opens a session on the camera through open.cgi and pulls the session ID out of the reply lines.
 */
using System;
using Selnevel.Common.NetWork;

namespace Selnevel.RecordedVideoUtility.Network.WVHttp
{
    public class ControlSession : Selnevel.Common.NetWork.WVHttp.ControlSession
    {
        public ControlSession(ConnectionData connectionData)
            : base(connectionData)
        {

        }

        /// <summary>
        /// Returns null when Connect fails. Otherwise it returns a SessionInformation built from
        /// the reply, even when no 's' line arrives. Exceptions are not caught here and propagate
        /// after Disconnect runs.
        /// </summary>
        public Common.NetWork.WVHttp.SessionInformation OpenCameraServer(RequestSettings requestSetting)
        {
            Common.NetWork.WVHttp.SessionInformation serverInformation = null;

            try
            {
                if (Connect(@"-wvhttp-01-/open.cgi?priority=5&v=null", requestSetting != null ? requestSetting : new RequestSettings()))
                {
                    string result = string.Empty;
                    string[] splitChar = new string[] { "==", ":=" };
                    serverInformation = new Common.NetWork.WVHttp.SessionInformation();
                    // Reads lines until the first empty one and splits each on '==' or ':='. Only
                    // a two-part line whose key is 's' sets SessionID: 's:=abc' gives abc, while
                    // 's:=' leaves one part and is ignored.
                    do
                    {
                        result = ReadLine();
                        if (!string.IsNullOrEmpty(result))
                        {
                            string[] splitSint = result.Split(splitChar, StringSplitOptions.RemoveEmptyEntries);
                            if (splitSint.Length == 2)
                            {
                                if (splitSint[0] == "s")
                                {
                                    serverInformation.SessionID = splitSint[1];
                                }
                            }
                        }
                    } while (!string.IsNullOrEmpty(result));

                }
            }
            finally
            {
                Disconnect();
            }

            return serverInformation;
        }
    }
}

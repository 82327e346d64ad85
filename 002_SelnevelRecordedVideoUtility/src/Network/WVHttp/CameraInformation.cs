/*
 * Extends the shared camera information class with two queries against the camera's info.cgi
 * endpoint. Each method connects with the given request settings, or new defaults when none are
 * passed. It then reads response lines until ReadLine returns an empty string and keeps the value
 * of the line that matches one key. Disconnect runs in a finally block, so each call opens and
 * closes its own connection.
 */
using System;
using System.Collections.Generic;
using Selnevel.Common.NetWork;
using Selnevel.Common.NetWork.WVHttp;

namespace Selnevel.RecordedVideoUtility.Network.WVHttp
{
    //###########################################################################
    // CameraInformationクラス
    //###########################################################################
    /// <summary>
    /// A CameraInformation object is an Interface to Camera Information.
    /// </summary>
    public class CameraInformation : Selnevel.Common.NetWork.WVHttp.CameraInformation
    {
        /// <summary>
        /// CameraInformation class contructor.
        /// </summary>
        /// <param name="connectionData">
        /// ConnectionData Object for manage connection Information.
        /// </param>
        public CameraInformation(ConnectionData connectionData)
            : base(connectionData) { }

        public string GetHWID(RequestSettings requestSetting = null)
        {
            string strResult = string.Empty;
            try
            {
                // When Connect returns false, no lines are read and the empty default is returned;
                // Disconnect still runs.
                if (base.Connect("-wvhttp-01-/info.cgi",
                    requestSetting != null ? requestSetting : new RequestSettings()))
                {
                    string line = string.Empty;
                    // If several lines carry the key, the last one read wins.
                    while (string.Empty != (line = base.ReadLine()))
                    {
                        if (line.StartsWith("s.hardware.id:="))
                        {
                            strResult = line.Replace("s.hardware.id:=", string.Empty);
                        }
                    }
                }
            }
            finally
            {
                base.Disconnect();
            }

            return strResult;
        }
        
        /// <summary>
        /// Returns 0 when the connection fails or no f.sd line is present.
        /// </summary>
        public int GetSDCardMountStatus(RequestSettings requestSetting = null)
        {
            int iSDStatus = 0 ;

            try
            {
                if (base.Connect("-wvhttp-01-/info.cgi", requestSetting != null ? requestSetting : new RequestSettings()))
                {
                    string line = string.Empty;
                    while (string.Empty != (line = base.ReadLine()))
                    {
                        // Both the ":=" and "==" forms are accepted. Each prefix is six characters
                        // long, so the Remove below strips either one; for example "f.sd==1" gives
                        // 1.
                        if (line.StartsWith("f.sd:=") || line.StartsWith("f.sd=="))
                        {
                            // Non-numeric text makes int.Parse throw, and the exception leaves the
                            // method after Disconnect has run.
                            iSDStatus = int.Parse(line.Remove(0, "f.sd:=".Length));
                        }
                    }
                }
            }
            finally
            {
                base.Disconnect();
            }

            return iSDStatus;
        }

    }
}

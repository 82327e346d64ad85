/*
 * Checks through the camera's session.cgi command whether a session ID is still valid, extending
 * the common ChangeSession type.
 */
using System;

using Selnevel.Common.NetWork;
using Selnevel.Common.NetWork.WVHttp;

namespace Selnevel.RecordedVideoUtility.Network.WVHttp
{
    public class ChangeSession : Selnevel.Common.NetWork.WVHttp.ChangeSession
    {
        public ChangeSession(ConnectionData connectionData)
            : base(connectionData)
        {

        }

        /// <summary>
        /// セッションが有効か検証する
        /// </summary>
        /// <param name="sessionID"></param>
        /// <returns>true : 有効 / false : 無効</returns>
        public bool CheckSession(string sessionID, RequestSettings requestSetting)
        {
            // An empty ID is reported invalid without contacting the camera.
            if (string.IsNullOrEmpty(sessionID))
            {
                return false;
            }

            try
            {
                string command = "-wvhttp-01-/session.cgi?&s=" + sessionID;

                // A failed connect counts as invalid. On success the body is read through and the
                // session is taken as valid.
                if (Connect(command, requestSetting != null ? requestSetting : new RequestSettings()))
                {
                    ReadAll();
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                // A WebException with status OK and a message starting with the 501 status prefix
                // means the camera rejected the session, so it maps to false. Every other
                // exception is rethrown after Disconnect runs in finally.
                if (ex is System.Net.WebException && ((System.Net.WebException)ex).Response is System.Net.HttpWebResponse 
                    && ((System.Net.HttpWebResponse)((System.Net.WebException)ex).Response).StatusCode == System.Net.HttpStatusCode.OK 
                    && ((System.Net.WebException)ex).Message.StartsWith("Livescope-Status:501"))
                {
                    return false;
                }

                throw ex;
            }
            finally
            {
                Disconnect();
            }

            return true;
        }
    }
}

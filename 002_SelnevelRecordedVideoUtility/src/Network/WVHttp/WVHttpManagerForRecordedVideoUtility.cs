/*
 * Gives the application one entry point for camera requests. Each method builds a fresh protocol
 * object on the shared connectionData, copies the manager's current camera and proxy
 * authentication methods into the request settings, and sends the manager's SessionID.
 * OpenCameraServer stores the session ID that the other calls then send, so it is expected to run
 * first. ControlSession, CameraInformation and ChangeSession calls hook those objects'
 * authentication-change events to the manager's handlers; the Exmem calls do not subscribe.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using Selnevel.Common;
using Selnevel.Common.NetWork;
using Selnevel.Common.NetWork.WVHttp;
using Selnevel.RecordedVideoUtility.Tool;

namespace Selnevel.RecordedVideoUtility.Network.WVHttp
{
    public class WVHttpManagerForRecordedVideoUtility : WVHttpManager
    {
        public WVHttpManagerForRecordedVideoUtility(ConnectionData connectionData)
            : base(connectionData, true)
        {

        }

        /// <summary>
        /// Returns false only when the connection fails; exceptions propagate. A reply without an
        /// 's' line still returns true, with SessionID copied from an object whose session line
        /// never arrived.
        /// </summary>
        public bool OpenCameraServer(RequestSettings requestSetting = null)
        {
            ControlSession controlSession = new ControlSession(connectionData);
            controlSession.CameraAuthenticMethodChanged += CameraAuthenticMethodChanged;
            controlSession.ProxyAuthenticMethodChanged += ProxyAuthenticMethodChanged;
            // A RequestSettings passed in by the caller is changed in place: its two
            // authentication fields are overwritten with the manager's current methods, here and
            // in every method below.
            if (requestSetting == null)
            {
                requestSetting = new RequestSettings();
            }
            requestSetting.AuthenticMethodForCamera = cameraAuthenticMethod;
            requestSetting.AuthenticMethodForProxy = proxyAuthenticMethod;

            SessionInformation info = controlSession.OpenCameraServer(requestSetting);

            if (info != null)
            {
                SessionID = info.SessionID;
            }

            return info != null;
        }

        /// <summary>
        /// Returns whatever CameraInformation.GetHWID yields for these settings, without storing it
        /// on the manager.
        /// </summary>
        public string GetHWID(RequestSettings requestSetting = null)
        {
            CameraInformation cameraInformation = new CameraInformation(connectionData);
            cameraInformation.CameraAuthenticMethodChanged += base.CameraAuthenticMethodChanged;
            cameraInformation.ProxyAuthenticMethodChanged += base.ProxyAuthenticMethodChanged;
            if (requestSetting == null)
            {
                requestSetting = new RequestSettings();
            }
            requestSetting.AuthenticMethodForCamera = cameraAuthenticMethod;
            requestSetting.AuthenticMethodForProxy = proxyAuthenticMethod;

            return cameraInformation.GetHWID(requestSetting);
        }

        /// <summary>
        /// The integer comes straight from CameraInformation and is not interpreted here.
        /// </summary>
        public int GetSDCardMountStatus(RequestSettings requestSetting = null)
        {
            CameraInformation cameraInformation = new CameraInformation(connectionData);
            cameraInformation.CameraAuthenticMethodChanged += base.CameraAuthenticMethodChanged;
            cameraInformation.ProxyAuthenticMethodChanged += base.ProxyAuthenticMethodChanged;
            if (requestSetting == null)
            {
                requestSetting = new RequestSettings();
            }
            requestSetting.AuthenticMethodForCamera = cameraAuthenticMethod;
            requestSetting.AuthenticMethodForProxy = proxyAuthenticMethod;

            return cameraInformation.GetSDCardMountStatus(requestSetting);
        }

        /// <summary>
        /// Checks the stored SessionID. A null or empty ID returns false without a request, and a
        /// session the camera rejects also returns false.
        /// </summary>
        public bool CheckSession(RequestSettings requestSetting = null)
        {
            ChangeSession changeSession = new ChangeSession(connectionData);
            changeSession.CameraAuthenticMethodChanged += base.CameraAuthenticMethodChanged;
            changeSession.ProxyAuthenticMethodChanged += base.ProxyAuthenticMethodChanged;
            if (requestSetting == null)
            {
                requestSetting = new RequestSettings();
            }
            requestSetting.AuthenticMethodForCamera = cameraAuthenticMethod;
            requestSetting.AuthenticMethodForProxy = proxyAuthenticMethod;

            return changeSession.CheckSession(base.SessionID, requestSetting);
        }

        /// <summary>
        /// Returns Exmem.Lock's code for the stored session. Responses with status 401 or 407
        /// surface as exceptions; other failures come back as codes.
        /// </summary>
        public Exmem.ErrorCode LockExMem(RequestSettings requestSetting = null)
        {
            Exmem exmem = new Exmem(connectionData);
            if (requestSetting == null)
            {
                requestSetting = new RequestSettings();
            }
            requestSetting.AuthenticMethodForCamera = cameraAuthenticMethod;
            requestSetting.AuthenticMethodForProxy = proxyAuthenticMethod;

            return exmem.Lock(base.SessionID, requestSetting);
        }

        /// <summary>
        /// Returns true whatever the camera did, since Exmem.Unlock never reports failure.
        /// </summary>
        public bool UnlockExMem(RequestSettings requestSetting = null)
        {
            Exmem exmem = new Exmem(connectionData);
            if (requestSetting == null)
            {
                requestSetting = new RequestSettings();
            }
            requestSetting.AuthenticMethodForCamera = cameraAuthenticMethod;
            requestSetting.AuthenticMethodForProxy = proxyAuthenticMethod;

            return exmem.Unlock(base.SessionID, requestSetting);
        }

        /// <summary>
        /// True only when the camera answered result=100 to the acknowledgement for the stored
        /// session.
        /// </summary>
        public bool SendAckExMem(RequestSettings requestSetting = null)
        {
            Exmem exmem = new Exmem(connectionData);
            if (requestSetting == null)
            {
                requestSetting = new RequestSettings();
            }
            requestSetting.AuthenticMethodForCamera = cameraAuthenticMethod;
            requestSetting.AuthenticMethodForProxy = proxyAuthenticMethod;

            return exmem.Ack(base.SessionID, requestSetting);
        }

        /// <summary>
        /// fileList is null whenever the returned code is not CODE_NORMAL, and the dates filter the
        /// listing only when both are given.
        /// </summary>
        public Exmem.ErrorCode GetFileListExMem(out List<string> fileList, RequestSettings requestSetting = null, DateTime? startDate = null, DateTime? endDate = null,
            BackgroundWorker worker = null)
        {
            Exmem exmem = new Exmem(connectionData);
            if (requestSetting == null)
            {
                requestSetting = new RequestSettings();
            }
            requestSetting.AuthenticMethodForCamera = cameraAuthenticMethod;
            requestSetting.AuthenticMethodForProxy = proxyAuthenticMethod;

            return exmem.GetFileList(out fileList, base.SessionID, requestSetting, startDate, endDate, worker);
        }

        /// <summary>
        /// imageData is replaced only on a JPEG reply. A false return or a WebException means no
        /// file was read.
        /// </summary>
        public bool GetFileExMem(string imageId, ref byte[] imageData, RequestSettings requestSetting = null)
        {
            Exmem exmem = new Exmem(connectionData);
            if (requestSetting == null)
            {
                requestSetting = new RequestSettings();
            }
            requestSetting.AuthenticMethodForCamera = cameraAuthenticMethod;
            requestSetting.AuthenticMethodForProxy = proxyAuthenticMethod;

            return exmem.GetFile(imageId, ref imageData, base.SessionID, requestSetting);
        }
        /// <summary>
        /// Both overloads return true only on result=100 and false when nothing was read, and they
        /// throw a WebException for any other result.
        /// </summary>
        public bool DeleteFileExMem(string imageId, RequestSettings requestSetting = null)
        {
            Exmem exmem = new Exmem(connectionData);
            if (requestSetting == null)
            {
                requestSetting = new RequestSettings();
            }
            requestSetting.AuthenticMethodForCamera = cameraAuthenticMethod;
            requestSetting.AuthenticMethodForProxy = proxyAuthenticMethod;

            return exmem.DeleteFile(imageId, base.SessionID, requestSetting);
        }

        public bool DeleteFileExMem(DateTime startTime, DateTime endTime, RequestSettings requestSetting = null)
        {
            Exmem exmem = new Exmem(connectionData);
            if (requestSetting == null)
            {
                requestSetting = new RequestSettings();
            }
            requestSetting.AuthenticMethodForCamera = cameraAuthenticMethod;
            requestSetting.AuthenticMethodForProxy = proxyAuthenticMethod;

            return exmem.DeleteFile(startTime, endTime, base.SessionID, requestSetting);
        }
    }
}

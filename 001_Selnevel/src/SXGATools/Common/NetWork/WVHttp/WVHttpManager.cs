/*
 * Drives a camera server over HTTP by wrapping separate request classes for these jobs: opening,
 * closing and changing a control session, claiming and yielding control rights, camera control,
 * pseudo commands, and fetching panorama images, still video images, camera information and a
 * video stream. Most calls build a fresh request object on the shared connectionData, attach the
 * public callback delegates or the manager's own handlers, and return the bool from that object's
 * start method. Camera information streaming and video streaming instead reuse one long-lived
 * object each. OpenCameraServer should come first: its session info callback stores SessionID,
 * which later calls write into their parameters, and its open type decides what follows a
 * successful claim. With manual authentication on, the camera and proxy methods that requests
 * report are kept and injected into every later request, and still image requests are queued and
 * sent one at a time.
 */
using System;
using System.Collections;
using System.Linq;
using System.IO;
using System.Net;

namespace Selnevel.Common.NetWork.WVHttp 
{
    public class WVHttpManager 
    {
        /// <summary>
        /// Set by StopGetVideoImage so that VideoImageCompleted empties the waiting queue instead
        /// of starting its next entry; cleared there, and in the failure and cancel handlers.
        /// </summary>
        private bool videoImageCancelled = false;
        /// <summary>
        /// Guards getVideoImageParamArray and videoImageCancelled, which both the public still
        /// image methods and the VideoImage callbacks change, so that those updates cannot
        /// interleave.
        /// </summary>
        private readonly Object syncObjectForGetVideoImage = new Object();

        /// <summary>
        /// One queued still image request: the VideoImage object that will send it, plus the
        /// parameter and settings to pass when it is started.
        /// </summary>
        public class GetVideoImageParameter
        {
            public VideoImage videoImage { get; set; }
            public VideoImageParameter videoParam { get; set; }
            public RequestSettings requestSetting { get; set; }

            public GetVideoImageParameter()
            {
                videoImage = null;
                videoParam = null;
                requestSetting = null;
            }
        }
        /// <summary>
        /// First-in first-out queue of GetVideoImageParameter entries; index 0 is the request in
        /// flight, and the rest wait until VideoImageCompleted starts them in turn.
        /// </summary>
        private ArrayList getVideoImageParamArray = new ArrayList();

        public delegate void OpenCompletedDelegate();

        /// <summary>
        /// Raised by OpenCameraServerComp once the open request completes.
        /// </summary>
        public OpenCompletedDelegate OpenCameraServerCompleted { get; set; }
        public HttpProtocol.CancelDelegate ControlSessionCancelled { get; set; }
        /// <summary>
        /// Receives open failures, after a 401 or 407 response has already cleared the connection
        /// data.
        /// </summary>
        public HttpProtocol.ExceptionDelegate ControlSessionExcept { get; set; }

        /// <summary>
        /// ChangeSessionCompleted and ChangeSessionExcept are copied into each ChangeSession object
        /// when it is built, so reassigning them later does not reach a request already started.
        /// </summary>
        public ChangeSession.ChangeSessionCompletedDelegate ChangeSessionCompleted { get; set; }
        public HttpProtocol.CancelDelegate ChangeSessionCancelled { get; set; }
        public HttpProtocol.ExceptionDelegate ChangeSessionExcept { get; set; }

        /// <summary>
        /// On the plain ClaimCameraControlRight path this is read only when the claim completes,
        /// after any automatic camera control, whereas ClaimCameraControlRightForFixCamera copies
        /// it into the request when it is built.
        /// </summary>
        public ControlRight.ClaimCompletedDelegate ClaimCameraControlRightCompleted { get; set; }
        public ControlRight.YieldCompletedDelegate YieldCameraControlRightCompleted { get; set; }
        public HttpProtocol.CancelDelegate ControlRightCancelled { get; set; }
        public HttpProtocol.ExceptionDelegate ControlRightExcept { get; set; }

        public ControlCamera.ControlCameraCompletedDelegate ControlCameraCompleted { get; set; }
        public HttpProtocol.CancelDelegate ControlCameraCancelled { get; set; }
        public HttpProtocol.ExceptionDelegate ControlCameraExcept { get; set; }

        public PanoramaImage.PanoramaImageCompletedDelegate GetPanoramaImageCompleted { get; set; }
        public HttpProtocol.CancelDelegate GetPanoramaImageCancelled { get; set; }
        public HttpProtocol.ExceptionDelegate GetPanoramaImageExcept { get; set; }

        public VideoImage.VideoImageCompletedDelegate GetVideoImageCompleted { get; set; }
        public HttpProtocol.CancelDelegate GetVideoImageCancelled { get; set; }
        public HttpProtocol.ExceptionDelegate GetVideoImageExcept { get; set; }

        public CameraInformation.InfoCompletedDelegate GetCameraInformationCompleted { get; set; }
        public HttpProtocol.CancelDelegate GetCameraInformationCancelled { get; set; }
        public HttpProtocol.ExceptionDelegate GetCameraInformationExcept { get; set; }

        /// <summary>
        /// The getter always returns null, and each assignment adds the value as one more handler
        /// on the shared cameraInformationStream, so assigning twice subscribes twice and nothing
        /// can be removed through this property; the next three properties work the same way.
        /// </summary>
        public CameraInformation.InfoCompletedDelegate GetCameraInformationStreamCompleted
        {
            get { return null; } 
            set
            {
                if( cameraInformationStream != null )
                {
                    cameraInformationStream.CameraInformationCompleted += value;
                }
            }
        }
        public CameraInformation.InfoForRawStreamCompletedDelegate GetCameraInformationRawStreamCompleted
        {
            get { return null; }
            set
            {
                if (cameraInformationStream != null)
                {
                    cameraInformationStream.CameraInformationForRawStreamCompleted += value;
                }
            }
        }
        public HttpProtocol.CancelDelegate GetCameraInformationStreamCancelled
        { 
            get { return null; } 
            set
            {
                if( cameraInformationStream != null )
                {
                    cameraInformationStream.Cancelled += value;
                }
            }
        }
        public HttpProtocol.ExceptionDelegate GetCameraInformationStreamExcept
        {
            get { return null; }
            set
            {
                if( cameraInformationStream != null )
                {
                    cameraInformationStream.Except += value;
                }
            }
        }

        /// <summary>
        /// Like the camera information stream properties, these four add handlers to the single
        /// videoStream object and always read back as null.
        /// </summary>
        public VideoStream.VideoStreamCompletedDelegate ReceiveVideoStreamCompleted
        {
            get { return null; } 
            set
            {
                if( videoStream != null )
                {
                    videoStream.VideoStreamCompleted += value;
                }
            }
        }
        public VideoStream.ImageCompletedDelegate ReceiveVideoStreamImageCompleted
        {
            get { return null;}
            set
            {
                if( videoStream != null )
                {
                    videoStream.ImageCompleted += value;
                }
            }
        }
        public HttpProtocol.CancelDelegate ReceiveVideoStreamCancelled
        { 
            get { return null;} 
            set
            {
                if( videoStream != null )
                {
                    videoStream.Cancelled += value;
                }
            }
        }
        public HttpProtocol.ExceptionDelegate ReceiveVideoStreamExcept
        {
            get { return null;}
            set
            {
                if( videoStream != null )
                {
                    videoStream.Except += value;
                }
            }
        }

        /// <summary>
        /// Copied into each Pseudo request when it is built; no cancel delegate exists for pseudo
        /// commands.
        /// </summary>
        public Pseudo.PseudoCompletedDelegate PseudoCompleted { get; set; }
        public HttpProtocol.ExceptionDelegate PseudoExcept { get; set; }

        /// <summary>
        /// 取得したセッションID。
        /// </summary>
        public string SessionID { get; set; }

        /// <summary>
        /// Built from the constructor argument and handed to every request object, both the one-off
        /// ones and the two long-lived streams; OpenCameraServerExcept clears it on authentication
        /// failures.
        /// </summary>
        protected ConnectionData connectionData = null;

        /// <summary>
        /// Created once in the constructor and reused by every Stream-type
        /// StartGetCameraInformation and every StartReceiveVideoStream; their callbacks come from
        /// the stream properties above.
        /// </summary>
        private CameraInformation cameraInformationStream = null;
        private VideoStream videoStream = null;

        /// <summary>
        /// Taken from the last OpenCameraServer parameter; ClaimCameraControlRightComp turns view
        /// restriction off after a successful claim only for the Mask, Preset and MD types.
        /// </summary>
        private ControlSessionParameter.OpenType openType = ControlSessionParameter.OpenType.Normal;

        /// <summary>
        /// NotUse in both fields keeps manual authentication off; the second constructor starts
        /// both at Unknown, and the AuthenticMethodChanged handlers then record what requests
        /// report, so later requests start with the method already learned.
        /// </summary>
        protected RequestSettings.AuthenticMethodType cameraAuthenticMethod = RequestSettings.AuthenticMethodType.NotUse;
        protected RequestSettings.AuthenticMethodType proxyAuthenticMethod = RequestSettings.AuthenticMethodType.NotUse;
        /// <summary>
        /// True as soon as either method is anything other than NotUse; request methods then fill
        /// RequestSettings from the two fields, and one-off request objects subscribe the change
        /// handlers.
        /// </summary>
        private bool isManualAuthenticate
        {
            get
            {
                if ((cameraAuthenticMethod != RequestSettings.AuthenticMethodType.NotUse) || (proxyAuthenticMethod != RequestSettings.AuthenticMethodType.NotUse))
                    return true;
                else
                    return false;
            }
        }
        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="connectData">通信用に使用するデータ群</param>
        /// 
        /// <remarks>
        /// <para>引数connectDataが持つデータがコピーされる。</para>
        /// </remarks>
        /// 
        /// <history>   
        ///     <date day="2010/4/2" version="1.0">新規作成</date>
        /// </history>
        public WVHttpManager(ConnectionData connectData)
        {
            //----------------------------------------------------------------
            // 各種コールバックとデリゲートの初期化
            //----------------------------------------------------------------
            OpenCameraServerCompleted = null;
            ControlSessionExcept = null;
            ClaimCameraControlRightCompleted = null;
            YieldCameraControlRightCompleted = null;
            ControlRightExcept = null;
            ControlCameraCompleted = null;
            ControlCameraExcept = null;
            GetPanoramaImageCompleted = null;
            GetPanoramaImageExcept = null;
            GetCameraInformationCompleted = null;
            GetCameraInformationExcept = null;

            // cameraInformationStream and videoStream are only created further down, so these
            // assignments reach setters that find them null and subscribe nothing.
            GetCameraInformationStreamCompleted = null;
            GetCameraInformationRawStreamCompleted = null;
            GetCameraInformationStreamExcept = null;

            ReceiveVideoStreamImageCompleted = null;			//ドメインによってはVideoStream起動時に開始ブロックに飛ぶため、VideoStreamは設定を他コールバック群より先にする
            ReceiveVideoStreamExcept = null;					//初期化の時点でコールバックが記録されているため
            PseudoCompleted = null;

            //------------------------------------------
            // 各通信用クラスの初期化
            //------------------------------------------
            connectionData = new ConnectionData(connectData);
            // Created once here and kept for the manager's lifetime; the Stop methods cancel these
            // objects rather than replace them.
            cameraInformationStream = new CameraInformation(connectionData);
            videoStream = new VideoStream(connectionData);

            // Empty until GetSessionInfoComp stores the server's session ID, so requests sent
            // before a successful open carry an empty session ID.
            SessionID = string.Empty;
        }

        /// <summary>
        /// Passing true turns on manual authentication: both methods start at Unknown, which makes
        /// isManualAuthenticate true. The two long-lived stream objects get the change handlers
        /// here, because their start methods do not subscribe them per call.
        /// </summary>
        public WVHttpManager(ConnectionData connectData, bool isManualAuthenticate) : this(connectData)
        {
            if (isManualAuthenticate)
            {
                cameraAuthenticMethod = RequestSettings.AuthenticMethodType.Unknown;
                proxyAuthenticMethod = RequestSettings.AuthenticMethodType.Unknown;

                cameraInformationStream.CameraAuthenticMethodChanged = CameraAuthenticMethodChanged;
                cameraInformationStream.ProxyAuthenticMethodChanged = ProxyAuthenticMethodChanged;

                videoStream.CameraAuthenticMethodChanged = CameraAuthenticMethodChanged;
                videoStream.ProxyAuthenticMethodChanged = ProxyAuthenticMethodChanged;
            }
        }

        /// <summary>
        /// Called by request objects when they settle on a camera authentication method; every
        /// request built afterwards uses the value, and when several requests report, the last
        /// report wins.
        /// </summary>
        protected void CameraAuthenticMethodChanged(RequestSettings.AuthenticMethodType authorizationType)
        {
            cameraAuthenticMethod = authorizationType;
        }

        /// <summary>
        /// Proxy counterpart of CameraAuthenticMethodChanged, stored for later requests.
        /// </summary>
        protected void ProxyAuthenticMethodChanged(RequestSettings.AuthenticMethodType authorizationType)
        {
            proxyAuthenticMethod = authorizationType;
        }

        /// <summary>
        /// カメラサーバーを開く。
        /// </summary>
        /// <param name="openParam">サーバに渡す api パラメータを格納した構造体</param>
        /// <returns>【bool】カメラサーバーを開くリクエストの送信に成功した場合はtrue。</returns>
        /// 
        /// <remarks>
        /// <para>カメラサーバーに対するOpenCommand。</para>
        /// </remarks>
        /// 
        /// <history>   
        ///     <date day="2010/4/2" version="1.0">新規作成</date>
        /// </history>
        public bool OpenCameraServer(ControlSessionParameter openParam)
        {
            return OpenCameraServer(openParam, null);
        }
        /// <summary>
        /// The session info, completion and failure callbacks go to the manager's own handlers
        /// rather than to the public delegates, so the manager can record SessionID and react to
        /// authentication failures itself before forwarding.
        /// </summary>
        public bool OpenCameraServer(ControlSessionParameter openParam, RequestSettings requestSetting)
        {
            //---------------------------------------
            // リクエストの開始処理
            //---------------------------------------
            ControlSession controlSession = new ControlSession(connectionData);
            controlSession.GetSessionInfoCompleted = new ControlSession.GetSessionInfoCompletedDelegate(GetSessionInfoComp);
            controlSession.OpenCompleted = new ControlSession.OpenCompletedDelegate(OpenCameraServerComp);
            controlSession.Except = new HttpProtocol.ExceptionDelegate(OpenCameraServerExcept);

            // With manual authentication on, a null requestSetting is replaced by a new one, while
            // a caller-supplied one is changed in place, so the learned camera and proxy methods
            // go out with this request; every request method below repeats this block.
            if (isManualAuthenticate)
            {
                if (requestSetting == null)
                {
                    requestSetting = new RequestSettings();
                }
                requestSetting.AuthenticMethodForCamera = cameraAuthenticMethod;
                requestSetting.AuthenticMethodForProxy = proxyAuthenticMethod;
                controlSession.CameraAuthenticMethodChanged += CameraAuthenticMethodChanged;
                controlSession.ProxyAuthenticMethodChanged += ProxyAuthenticMethodChanged;
            }

            // returnで、「カメラサーバーを開く」処理が成功したかが戻り値となる。
            if (openParam != null)
            {
                // Updated only when openParam is not null; otherwise the open type of an earlier
                // open, or Normal, stays in effect for later claims.
                openType = openParam.OpnType;
            }
            // The bool only reports whether the request was started; the server's answer arrives
            // later through the callbacks.
            return controlSession.StartOpenCameraServer(openParam, requestSetting);
        }

        /// <summary>
        /// セッション情報取得完了時に発生するイベント。コールバック登録用変数にメソッドを入れる。
        /// </summary>
        /// <param name="sessionInfo">取得できたカメラセッション情報</param>
        private void GetSessionInfoComp(SessionInformation sessionInfo)
        {
            //-------------------------------------------------------------------
            // 取得したセッションIDをSessionID変数に入れる
            //-------------------------------------------------------------------
            if (sessionInfo != null)
            {
                // Requests started after this point write this value into their parameter objects.
                SessionID = sessionInfo.SessionID;
            }
        }

        /// <summary>
        ///  カメラサーバーに対してリクエストが成功した時に発生するイベントのコールバックメソッド
        /// </summary>
        private void OpenCameraServerComp()
        {

            // Forwards only if a public delegate is assigned at completion time.
            if (OpenCameraServerCompleted != null)
            {
                OpenCameraServerCompleted();
            }
        }

        /// <summary>
        /// カメラサーバーに対してリクエストが失敗した時に発生するイベントのコールバックメソッド
        /// </summary>
        private void OpenCameraServerExcept(Exception exception)
        {
            // A 401 Unauthorized or 407 Proxy Authentication Required response clears the shared
            // connection data that every later request object also uses; other failures, including
            // those without an HTTP response, go straight to ControlSessionExcept.
            if (exception is WebException && ((WebException)exception).Response is HttpWebResponse)
                if (((HttpWebResponse)((WebException)exception).Response).StatusCode == HttpStatusCode.Unauthorized || ((HttpWebResponse)((WebException)exception).Response).StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
                    connectionData.ClearConnectionData();
            if (ControlSessionExcept != null)
            {
                ControlSessionExcept(exception);
            }
        }

        /// <summary>
        /// カメラサーバーを閉じる。
        /// </summary>
        /// <returns>【bool】カメラサーバーを閉じるリクエストの送信に成功した場合はtrue。 </returns>
        /// 
        /// <history>   
        ///     <date day="2010/4/2" version="1.0">新規作成</date>
        /// </history>
        public bool CloseCameraServer()
        {
            return CloseCameraServer(null);
        }
        /// <summary>
        /// Sends the close with the stored SessionID; no completion or failure callback is
        /// attached, so the returned bool is the only outcome the caller sees.
        /// </summary>
        public bool CloseCameraServer(RequestSettings requestSetting)
        {
            ControlSession controlSession = new ControlSession(connectionData);

            if (isManualAuthenticate)
            {
                if (requestSetting == null)
                {
                    requestSetting = new RequestSettings();
                }
                requestSetting.AuthenticMethodForCamera = cameraAuthenticMethod;
                requestSetting.AuthenticMethodForProxy = proxyAuthenticMethod;
                controlSession.CameraAuthenticMethodChanged += CameraAuthenticMethodChanged;
                controlSession.ProxyAuthenticMethodChanged += ProxyAuthenticMethodChanged;
            }

            // returnで、「カメラサーバーを閉じる」処理が成功したかが戻り値となる。
            return controlSession.CloseCameraServer(SessionID,requestSetting);
        }

        public bool ChangeSession(ControlSessionParameter sessionParam)
        {
            return ChangeSession(sessionParam, null);
        }
        /// <summary>
        /// Overwrites sessionParam.SessionID with the stored session; a null sessionParam is passed
        /// on unchanged to StartChangeSession.
        /// </summary>
        public bool ChangeSession(ControlSessionParameter sessionParam, RequestSettings requestSetting)
        {
            ChangeSession changeSession = new ChangeSession(connectionData);
            changeSession.ChangeSessionCompleted = ChangeSessionCompleted;
            changeSession.Except = ChangeSessionExcept;

            if (isManualAuthenticate)
            {
                if (requestSetting == null)
                {
                    requestSetting = new RequestSettings();
                }
                requestSetting.AuthenticMethodForCamera = cameraAuthenticMethod;
                requestSetting.AuthenticMethodForProxy = proxyAuthenticMethod;
                changeSession.CameraAuthenticMethodChanged += CameraAuthenticMethodChanged;
                changeSession.ProxyAuthenticMethodChanged += ProxyAuthenticMethodChanged;
            }

            // returnで、「チェンジセッションの処理」が成功したかが戻り値となる。
            if (sessionParam != null)
            {
                sessionParam.SessionID = SessionID;
            }
            return changeSession.StartChangeSession(sessionParam, requestSetting);
        }

        /// <summary>
        /// カメラの操作権を要求する。
        /// </summary>
        /// <returns>【bool】claimコマンドの送信に成功した場合はtrue。 </returns>
        /// 
        /// <history>   
        ///     <date day="2010/4/2" version="1.0">新規作成</date>
        /// </history>
        public bool ClaimCameraControlRight()
        {
            return ClaimCameraControlRight(null);
        }
        /// <summary>
        /// Unlike the fixed-camera variant, completion goes through ClaimCameraControlRightComp, so
        /// a successful claim can first reset view restriction; failures go to ControlRightExcept
        /// as copied now.
        /// </summary>
        public bool ClaimCameraControlRight(RequestSettings requestSetting)
        {
            ControlRight controlRight = new ControlRight(connectionData);
            controlRight.ClaimCompleted = new ControlRight.ClaimCompletedDelegate(ClaimCameraControlRightComp);
            controlRight.Except = ControlRightExcept;

            if (isManualAuthenticate)
            {
                if (requestSetting == null)
                {
                    requestSetting = new RequestSettings();
                }
                requestSetting.AuthenticMethodForCamera = cameraAuthenticMethod;
                requestSetting.AuthenticMethodForProxy = proxyAuthenticMethod;
                controlRight.CameraAuthenticMethodChanged += CameraAuthenticMethodChanged;
                controlRight.ProxyAuthenticMethodChanged += ProxyAuthenticMethodChanged;
            }

            // returnで、「カメラコントロール権を要求」処理が成功したかが戻り値となる。
            return controlRight.StartClaim(SessionID, requestSetting);
        }
        /// <summary>
        /// For example, after an open of type Preset and a response containing enabled, this calls
        /// ControlCamera(true, param), which becomes ControlCamera(true, param, null) and blocks in
        /// DoControlCameraSync with ViewRestriction off. Only then does
        /// ClaimCameraControlRightCompleted run. For other open types, or for other responses, the
        /// method only forwards.
        /// </summary>
        private void ClaimCameraControlRightComp(string responseValue)
        {
            if (responseValue.Contains("enabled"))
            {
                switch (openType)
                {
                    case ControlSessionParameter.OpenType.Mask:
                    case ControlSessionParameter.OpenType.Preset:
                    case ControlSessionParameter.OpenType.MD:
                        bool isSync = true;
                        ControlCameraParameter param = new ControlCameraParameter();
                        param.SessionID = SessionID;
                        param.ViewRestriction = ControlCameraParameter.OnOff.off;
                        ControlCamera(isSync, param);
                        break;
                }
            }

            if (ClaimCameraControlRightCompleted != null)
            {
                ClaimCameraControlRightCompleted(responseValue);
            }
        }

        /// <summary>
        /// カメラの撮影操作権を要求する。
        /// </summary>
        /// <returns>【bool】claimコマンドの送信に成功した場合はtrue。 </returns>
        /// 
        /// <history>   
        ///     <date day="2010/4/2" version="1.0">新規作成</date>
        /// </history>
        public bool ClaimCameraControlRightForFixCamera()
        {
            return ClaimCameraControlRightForFixCamera(null);
        }
        /// <summary>
        /// Claims the right the same way but hands ClaimCameraControlRightCompleted straight to the
        /// request, so no open-type handling runs after the claim.
        /// </summary>
        public bool ClaimCameraControlRightForFixCamera(RequestSettings requestSetting)
        {
            ControlRight controlRight = new ControlRight(connectionData);
            controlRight.ClaimCompleted = ClaimCameraControlRightCompleted;
            controlRight.Except = ControlRightExcept;

            if (isManualAuthenticate)
            {
                if (requestSetting == null)
                {
                    requestSetting = new RequestSettings();
                }
                requestSetting.AuthenticMethodForCamera = cameraAuthenticMethod;
                requestSetting.AuthenticMethodForProxy = proxyAuthenticMethod;
                controlRight.CameraAuthenticMethodChanged += CameraAuthenticMethodChanged;
                controlRight.ProxyAuthenticMethodChanged += ProxyAuthenticMethodChanged;
            }

            // returnで、「カメラコントロール権を要求」処理が成功したかが戻り値となる。
            return controlRight.StartClaim(SessionID, requestSetting);
        }

        /// <summary>
        /// カメラの操作権を放棄する。
        /// </summary>
        /// <returns>【bool】yieldコマンドの送信に成功した場合はtrue。 </returns>
        /// 
        /// <history>   
        ///     <date day="2010/4/2" version="1.0">新規作成</date>
        /// </history>
        public bool YieldCameraControlRight()
        {
            return YieldCameraControlRight(null);
        }
        /// <summary>
        /// Takes the yield and failure delegates as they are at call time, and the stored
        /// SessionID.
        /// </summary>
        public bool YieldCameraControlRight(RequestSettings requestSetting)
        {
            ControlRight controlRight = new ControlRight(connectionData);
            controlRight.YieldCompleted = YieldCameraControlRightCompleted;
            controlRight.Except = ControlRightExcept;

            if (isManualAuthenticate)
            {
                if (requestSetting == null)
                {
                    requestSetting = new RequestSettings();
                }
                requestSetting.AuthenticMethodForCamera = cameraAuthenticMethod;
                requestSetting.AuthenticMethodForProxy = proxyAuthenticMethod;
                controlRight.CameraAuthenticMethodChanged += CameraAuthenticMethodChanged;
                controlRight.ProxyAuthenticMethodChanged += ProxyAuthenticMethodChanged;
            }

            // returnで、「カメラコントロール権を放棄」処理が成功したかが戻り値となる。
            return controlRight.StartYield(SessionID, requestSetting);
        }

        /// <summary>
        /// カメラを制御する。
        /// </summary>
        /// <returns>【bool】カメラ制御コマンドの送信に成功した場合はtrue。 </returns>
        /// 
        /// <history>   
        ///     <date day="2010/4/2" version="1.0">新規作成</date>
        /// </history>
        public bool ControlCamera(ControlCameraParameter controlCameraParam)
        {
            return ControlCamera(controlCameraParam, null);
        }
        public bool ControlCamera(ControlCameraParameter controlCameraParam, RequestSettings requestSetting)
        {
            return ControlCamera(false, controlCameraParam, requestSetting);
        }
        public bool ControlCamera(bool isSync, ControlCameraParameter controlCameraParam)
        {
            return ControlCamera(isSync, controlCameraParam, null);
        }
        /// <summary>
        /// Writes SessionID into a non-null parameter, then either blocks in DoControlCameraSync
        /// and returns its result, or attaches the public completion and failure delegates and
        /// starts an asynchronous request. The sync path attaches neither delegate, so its outcome
        /// is known only from the returned bool.
        /// </summary>
        public bool ControlCamera(bool isSync, ControlCameraParameter controlCameraParam, RequestSettings requestSetting)
        {
            ControlCamera controlCamera = new ControlCamera(connectionData);

            if (isManualAuthenticate)
            {
                if (requestSetting == null)
                {
                    requestSetting = new RequestSettings();
                }
                requestSetting.AuthenticMethodForCamera = cameraAuthenticMethod;
                requestSetting.AuthenticMethodForProxy = proxyAuthenticMethod;
                controlCamera.CameraAuthenticMethodChanged += CameraAuthenticMethodChanged;
                controlCamera.ProxyAuthenticMethodChanged += ProxyAuthenticMethodChanged;
            }

            if (controlCameraParam != null)
            {
                controlCameraParam.SessionID = SessionID;
            }

            // 同期処理
            if (isSync)
            {
                return controlCamera.DoControlCameraSync(controlCameraParam, requestSetting);
            }

            // 非同期処理
            controlCamera.ControlCameraCompleted = ControlCameraCompleted;
            controlCamera.Except = ControlCameraExcept;

            return controlCamera.StartControlCamera(controlCameraParam, requestSetting);
        }

        /// <summary>
        /// パノラマ画像を取得する。
        /// </summary>
        /// <param name="panoramaParam">サーバに渡す api パラメータを格納した構造体</param>
        /// <returns>【bool】パノラマ画像の取得に成功した場合はtrue。 </returns>
        /// 
        /// <history>   
        ///     <date day="2010/4/2" version="1.0">新規作成</date>
        /// </history>
        public bool GetPanoramaImage(PanoramaImageParameter panoramaParam)
        {
            return GetPanoramaImage(panoramaParam, null);
        }
        /// <summary>
        /// Same pattern as ChangeSession: the delegates are copied at call time, and SessionID is
        /// written into a non-null parameter before the request starts.
        /// </summary>
        public bool GetPanoramaImage(PanoramaImageParameter panoramaParam, RequestSettings requestSetting)
        {
            PanoramaImage panoramaImage = new PanoramaImage(connectionData);
            panoramaImage.PanoramaImageCompleted = GetPanoramaImageCompleted;
            panoramaImage.Except = GetPanoramaImageExcept;

            if (isManualAuthenticate)
            {
                if (requestSetting == null)
                {
                    requestSetting = new RequestSettings();
                }
                requestSetting.AuthenticMethodForCamera = cameraAuthenticMethod;
                requestSetting.AuthenticMethodForProxy = proxyAuthenticMethod;
                panoramaImage.CameraAuthenticMethodChanged += CameraAuthenticMethodChanged;
                panoramaImage.ProxyAuthenticMethodChanged += ProxyAuthenticMethodChanged;
            }

            if (panoramaParam != null)
            {
                panoramaParam.SessionID = SessionID;
            }

            // returnで、「パノラマ画像を取得」処理が成功したかが戻り値となる。
            return panoramaImage.StartPanoramaImage(panoramaParam, requestSetting);
        }

        /// <summary>
        /// ビデオ画像を静止画で取得する。
        /// </summary>
        /// <param name="videoParam">サーバに渡す api パラメータを格納した構造体</param>
        /// <returns>【bool】ビデオ画像の取得に成功した場合はtrue。 </returns>
        /// 
        /// <history>   
        ///     <date day="2010/4/2" version="1.0">新規作成</date>
        /// </history>
        public bool GetVideoImage(VideoImageParameter videoParam)
        {
            return GetVideoImage(videoParam, null);
        }
        /// <summary>
        /// Each call gets its own VideoImage object, but only one is sent at a time. The request
        /// joins getVideoImageParamArray and is started at once only if the queue was empty;
        /// otherwise true is returned and VideoImageCompleted starts it later. For example, three
        /// calls in a row start the first and queue the other two, which both return true before
        /// they are sent.
        /// </summary>
        public bool GetVideoImage(VideoImageParameter videoParam, RequestSettings requestSetting)
        {
            bool retval = false;

            lock (syncObjectForGetVideoImage)
            {
                VideoImage videoImage = new VideoImage(connectionData);
                // The manager's handlers are added before the public delegates, so the queue is
                // advanced or cleared before the caller's callback runs.
                videoImage.VideoImageCompleted = new VideoImage.VideoImageCompletedDelegate(VideoImageCompleted);
                videoImage.Except = new HttpProtocol.ExceptionDelegate(VideoImageExcept);
                videoImage.Cancelled = new HttpProtocol.CancelDelegate(VideoImageCancelled);
                videoImage.VideoImageCompleted += GetVideoImageCompleted;
                videoImage.Except += GetVideoImageExcept;
                videoImage.Cancelled += GetVideoImageCancelled;

                if (isManualAuthenticate)
                {
                    if (requestSetting == null)
                    {
                        requestSetting = new RequestSettings();
                    }
                    requestSetting.AuthenticMethodForCamera = cameraAuthenticMethod;
                    requestSetting.AuthenticMethodForProxy = proxyAuthenticMethod;
                    videoImage.CameraAuthenticMethodChanged += CameraAuthenticMethodChanged;
                    videoImage.ProxyAuthenticMethodChanged += ProxyAuthenticMethodChanged;
                }

                if (videoParam != null)
                {
                    videoParam.SessionID = SessionID;
                }

                // The settings are stored with the entry, so a queued request later starts with
                // the authentication methods known at this moment, not the ones learned in
                // between.
                getVideoImageParamArray.Add(new GetVideoImageParameter { videoImage = videoImage, videoParam = videoParam, requestSetting = requestSetting });
                // Count is checked after the add, so a count of one or less means this entry is
                // the only one and therefore the head.
                if (getVideoImageParamArray.Count <= 1)
                {
                    retval = videoImage.StartVideoImage(videoParam, requestSetting);
                }
                else
                {
                    retval = true;
                }
            }

            return retval;
        }

        /// <summary>
        /// Cancels only the request in flight at the head. If that request still completes, the
        /// flag makes VideoImageCompleted drop the waiting entries; if the cancel is reported,
        /// VideoImageCancelled clears them.
        /// </summary>
        public void StopGetVideoImage()
        {
            lock (syncObjectForGetVideoImage)
            {
                if (getVideoImageParamArray.Count > 0)
                {
                    videoImageCancelled = true;
                    ((GetVideoImageParameter)getVideoImageParamArray[0]).videoImage.Cancel();
                }
            }
        }

        /// <summary>
        /// Runs when the head request completes. With queue [A, B, C], A finishing leaves [B, C]
        /// and starts B with its stored parameter and settings. After StopGetVideoImage, the same
        /// step leaves [] and clears the flag instead.
        /// </summary>
        private void VideoImageCompleted(int serialNumber, Byte[] jpegImageData)
        {
            lock (syncObjectForGetVideoImage)
            {
                if (getVideoImageParamArray.Count > 0)
                {
                    //  先頭の要求を削除する
                    getVideoImageParamArray.RemoveAt(0);

                    if (getVideoImageParamArray.Count > 0)
                    {
                        GetVideoImageParameter getVideoImageParameter = (GetVideoImageParameter)getVideoImageParamArray[0];
                        if (videoImageCancelled)
                        {
                            getVideoImageParamArray.Clear();
                            videoImageCancelled = false;    //  本実装としては、ここで videoImageCancelled = false; とする必要はないのだが、暫定処理として残す。
                        }
                        else
                        {
                            getVideoImageParameter.videoImage.StartVideoImage(getVideoImageParameter.videoParam, getVideoImageParameter.requestSetting);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// A failure of the request in flight also drops every waiting entry, so queued requests
        /// that returned true are never sent; the flag is cleared as well.
        /// </summary>
        private void VideoImageExcept(Exception except)
        {
            lock (syncObjectForGetVideoImage)
            {
                getVideoImageParamArray.Clear();
                videoImageCancelled = false;
            }
        }
        /// <summary>
        /// A reported cancel empties the queue the same way, including entries added after
        /// StopGetVideoImage was called.
        /// </summary>
        private void VideoImageCancelled()
        {
            lock (syncObjectForGetVideoImage)
            {
                getVideoImageParamArray.Clear();
                videoImageCancelled = false;
            }
        }

        /// <summary>
        /// カメラ情報を取得する。
        /// </summary>
        /// <param name="item">カメラ情報項目</param>
        /// <param name="type">カメラ情報取得タイプ</param>
        /// <param name="timeout">カメラ情報ストリームの取得タイムアウト時間</param>
        /// <returns>【bool】カメラ情報取得コマンドの送信に成功した場合はtrue。 </returns>
        /// 
        /// <history>   
        ///     <date day="2010/4/2" version="1.0">新規作成</date>
        /// </history>
        public bool StartGetCameraInformation(string[] item, CameraInformation.CameraInformationType type, Int32 timeout)
        {
            return StartGetCameraInformation(item, type, timeout, null);
        }
        /// <summary>
        /// Stream requests go to the single cameraInformationStream, whose callbacks and
        /// authentication handlers were attached earlier. Every other type builds a new
        /// CameraInformation that copies GetCameraInformationCompleted and
        /// GetCameraInformationExcept now and subscribes the authentication handlers itself. false
        /// comes back only for a Stream request while the stream object is null.
        /// </summary>
        public bool StartGetCameraInformation(string[] item, CameraInformation.CameraInformationType type, Int32 timeout, RequestSettings requestSetting)
        {
            if (isManualAuthenticate)
            {
                if (requestSetting == null)
                {
                    requestSetting = new RequestSettings();
                }
                requestSetting.AuthenticMethodForCamera = cameraAuthenticMethod;
                requestSetting.AuthenticMethodForProxy = proxyAuthenticMethod;
            }

            // returnで、「カメラ情報を取得」処理が成功したかが戻り値となる。
            if (type == CameraInformation.CameraInformationType.Stream)
            {
                if (cameraInformationStream != null)
                {
                    return cameraInformationStream.StartCameraInformation(SessionID, item, type, timeout, requestSetting);
                }
            }
            else
            {
                CameraInformation cameraInformation = new CameraInformation(connectionData);
                cameraInformation.CameraInformationCompleted = GetCameraInformationCompleted;
                cameraInformation.Except = GetCameraInformationExcept;

                if (isManualAuthenticate)
                {
                    cameraInformation.CameraAuthenticMethodChanged += CameraAuthenticMethodChanged;
                    cameraInformation.ProxyAuthenticMethodChanged += ProxyAuthenticMethodChanged;
                }

                return cameraInformation.StartCameraInformation(SessionID, item, type, timeout, requestSetting);
            }
            return false;
        }

        /// <summary>
        /// カメラ情報ストリームの取得停止（コールバック登録しているもののみ）
        /// </summary>
        public void StopGetCameraInformationStream()
        {
            // Cancels the shared stream object only; one-off information requests started by
            // StartGetCameraInformation are not tracked and cannot be stopped here.
            if (cameraInformationStream != null)
            {
                cameraInformationStream.Cancel();
            }
        }

        /// <summary>
        /// CameraInformationが持つ最終チャンク更新時刻を取得する
        /// </summary>
        /// <param name="cameraInfo">望遠レンズ情報、WJPセンサー情報、設定情報のいずれか1つのインスタンス</param>
        /// <returns>最終更新時刻である チャンク更新時刻。cameraInfoがnullの場合は -1。</returns>
        public double GetLastTimestampOfCameraInformation(CameraInformation cameraInfo)
        {
            // Works on any CameraInformation instance passed in, not just the manager's own
            // stream, and returns -1 for null instead of calling into it.
            if (cameraInfo != null)
                return cameraInfo.GetLastTimestampDouble();
            else
                return -1;
        }

        /// <summary>
        /// カメラ情報ストリームの最終チャンク情報を取得する（コールバック登録せずに取得）
        /// </summary>
        /// <param name="cameraInfo">望遠レンズ情報、WJPセンサー情報、設定情報のいずれか1つのインスタンス</param>
        /// <param name="parameter">取得したいパラメーターの名前</param>
        /// <param name="type">取得したいパラメーターのinteger もしくは double のどちらか</param>
        /// <param name="camOperator">カメラ動作状態</param>
        /// <returns>指定したパラメーターの最終更新値</returns>
        public object GetLastCameraInformation(CameraInformation cameraInfo, String parameter, System.Type type, out CameraInformation.CameraOperator camOperator)
        {
            // As an out parameter, camOperator must be assigned before any return. Unknown is what
            // the caller sees for a null cameraInfo; a non-null one overwrites it through the
            // inner call.
            camOperator = CameraInformation.CameraOperator.Unknown;   // パラメータ不正のため、エラー設定
            if (cameraInfo != null)
                return cameraInfo.GetLastCameraInformation(parameter, type, out camOperator);
            else
                return null;
        }

        /// <summary>
        /// カメラ情報ストリームの最終チャンク情報を取得する（コールバック登録せずに取得）
        /// </summary>
        /// <param name="cameraInfo">望遠レンズ情報、WJPセンサー情報、設定情報のいずれか1つのインスタンス</param>
        /// <param name="parameters">取得したいパラメーターの名前の配列</param>
        /// <param name="types">取得したいパラメーターのinteger もしくは double のどちらか(配列数はparametersの項目数と一致していることが必要)</param>
        /// <param name="camOperators">カメラ動作状態</param>
        /// <returns>指定したパラメーターの最終更新値</returns>
        public object[] GetLastCameraInformationArray(CameraInformation cameraInfo, String[] parameters, System.Type[] types, out CameraInformation.CameraOperator[] camOperators)
        {
            // For a null cameraInfo the caller gets an array sized to parameters.Length with every
            // element at the enum's default value, or null when parameters is null; a non-null
            // cameraInfo replaces the array through the inner call.
            camOperators = parameters != null ? new CameraInformation.CameraOperator[parameters.Length] : null;
            if (cameraInfo != null)
            {
                return cameraInfo.GetLastCameraInformationArray(parameters, types, out camOperators);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// ビデオストリームの取得を開始する。
        /// </summary>
        /// <param name="videoParam">サーバに渡す api パラメータを格納した構造体</param>
        /// <returns>【bool】ビデオストリームの受信を開始した場合はtrue。 </returns>
        /// 
        /// <history>   
        ///     <date day="2010/4/2" version="1.0">新規作成</date>
        /// </history>
        public bool StartReceiveVideoStream(VideoStreamParameter videoParam)
        {
            return StartReceiveVideoStream(videoParam, null);
        }
        /// <summary>
        /// Uses the single videoStream, so frames, errors and cancels go to handlers attached
        /// through the ReceiveVideoStream properties; SessionID is written into a non-null
        /// parameter first.
        /// </summary>
        public bool StartReceiveVideoStream(VideoStreamParameter videoParam, RequestSettings requestSetting)
        {
            if (isManualAuthenticate)
            {
                if (requestSetting == null)
                {
                    requestSetting = new RequestSettings();
                }
                requestSetting.AuthenticMethodForCamera = cameraAuthenticMethod;
                requestSetting.AuthenticMethodForProxy = proxyAuthenticMethod;
            }

            if (videoStream != null)
            {
                if (videoParam != null)
                {
                    videoParam.SessionID = SessionID;
                }
                // returnで、「ビデオストリームの受信を開始」処理が成功したかが戻り値となる。
                return videoStream.StartVideoStream(videoParam, requestSetting);
            }
            return false;
        }

        /// <summary>
        /// ビデオストリームの取得を停止する ( StartReceiveVideoStreamメソッドの逆 )。
        /// </summary>
        /// 
        /// <history>   
        ///     <date day="2010/4/2" version="1.0">新規作成</date>
        /// </history>
        public void StopReceiveVideoStream()
        {
            // Cancels the shared stream but keeps the object, so a later StartReceiveVideoStream
            // reuses it.
            if (videoStream != null)
            {
                videoStream.Cancel();
            }
        }

        /// <summary>
        /// Pseudoコマンドを送る。
        /// </summary>
        /// <param name="pseudoParam">psdパラメータ</param>
        public bool PseudoControl(PseudoParameter pseudoParam)
        {
            return PseudoControl(pseudoParam, null);
        }
        /// <summary>
        /// Follows the ChangeSession pattern, with the pseudo delegates copied at call time.
        /// </summary>
        public bool PseudoControl(PseudoParameter pseudoParam, RequestSettings requestSetting)
        {
            Pseudo pseudo = new Pseudo(connectionData);
            pseudo.PseudoCompleted = PseudoCompleted;
            pseudo.Except = PseudoExcept;

            if (isManualAuthenticate)
            {
                if (requestSetting == null)
                {
                    requestSetting = new RequestSettings();
                }
                requestSetting.AuthenticMethodForCamera = cameraAuthenticMethod;
                requestSetting.AuthenticMethodForProxy = proxyAuthenticMethod;
                pseudo.CameraAuthenticMethodChanged += CameraAuthenticMethodChanged;
                pseudo.ProxyAuthenticMethodChanged += ProxyAuthenticMethodChanged;
            }

            if (pseudoParam != null)
            {
                pseudoParam.SessionID = SessionID;
            }
            return pseudo.StartPseudo(pseudoParam, requestSetting);
        }
    }
}

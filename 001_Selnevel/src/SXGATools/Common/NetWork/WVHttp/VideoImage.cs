/*
 * Fetches a single JPEG frame through image.cgi on a background worker, optionally with pan, tilt
 * and zoom commands. StartVideoImage passes the parameter and the optional settings to
 * VideoImageWorker. VideoImageWorker connects, reads the frame number header, and then reads the
 * whole body into a private Response. VideoImageWorkerCompleted then raises Cancelled, Except, or
 * VideoImageCompleted with the serial number and the bytes. The worker shares the base connection
 * and the backgroundWorker field, so only one run can be active. Each run disconnects in its
 * finally block.
 */
using System;
using System.ComponentModel;

namespace Selnevel.Common.NetWork.WVHttp
{
    /// <summary>
    /// image.cgiのプロトコルを管理する定義
    /// </summary>
    public class VideoImage : HttpProtocol
    {
        #region デリゲート

        /// <summary>
        /// 画像取得完了デリゲート
        /// </summary>
        /// <param name="serialNumber">シリアル番号</param>
        /// <param name="jpegImageData">Ｊｐｅｇ画像データ</param>
        public delegate void VideoImageCompletedDelegate(int serialNumber, byte[] jpegImageData);

        #endregion

        #region イベント

        /// <summary>
        /// 画像取得完了イベント
        /// </summary>
        public VideoImageCompletedDelegate VideoImageCompleted = null;

        #endregion

        #region メソッド
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="connectionData">コネクションデータ</param>
        public VideoImage(ConnectionData connectionData)
            : base(connectionData)
        {
        }

        /// <summary>
        /// 非同期通信を開始する
        /// </summary>
        /// <param name="videoParam">ビデオ画像パラメータ</param>
        /// <returns>true:image.cgi成功/false:image.cgi失敗</returns>
        public bool StartVideoImage(VideoImageParameter videoParam)
        {
            // Null settings make the worker use a new RequestSettings with its defaults.
            return StartVideoImage(videoParam, null);
        }

        /// <summary>
        /// 非同期通信を開始する
        /// </summary>
        /// <param name="videoParam">ビデオ画像パラメータ</param>
        /// <param name="requestSetting">リクエスト接続設定</param>
        /// <returns>true:image.cgi成功/false:image.cgi失敗</returns>
        public bool StartVideoImage(VideoImageParameter videoParam, RequestSettings requestSetting)
        {
            //すでにバックグラウンド処理中だった場合、何もしない
            if (backgroundWorker != null && backgroundWorker.IsBusy)
            {
                // Returns false, and starts nothing, if a run is active or the parameter is null.
                return false;
            }

            if (videoParam == null)
            {
                return false;
            }

            backgroundWorker = new BackgroundWorker();
            backgroundWorker.WorkerSupportsCancellation = true;
            backgroundWorker.DoWork += new DoWorkEventHandler(VideoImageWorker);
            backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(VideoImageWorkerCompleted);
            // The array order must match the indexes that VideoImageWorker reads. A true return
            // means only that the run has started.
            backgroundWorker.RunWorkerAsync(new object[] { videoParam, requestSetting });
            return true;
        }
        #endregion

        /// <summary>
        /// image.cgiのバックグラウンド処理
        /// </summary>
        /// <param name="sender">呼び出し先</param>
        /// <param name="args">引数</param>
        private void VideoImageWorker(object sender, DoWorkEventArgs args)
        {
            // objArgs[1] may be null, in which case defaults are used when connecting.
            object[] objArgs = args.Argument as object[];
            VideoImageParameter videoParam = objArgs[0] as VideoImageParameter;
            RequestSettings requestSetting = objArgs[1] as RequestSettings;
            // The worker handle is needed only in the catch block. There is no per-step
            // cancellation check here, so a pending cancel matters only if an exception occurs.
            BackgroundWorker parentHandle = sender as BackgroundWorker;
            try
            {
                //コネクト
                if (Connect(GetCommandString(videoParam), (requestSetting == null) ? new RequestSettings() : requestSetting))
                {
                    //Jpegイメージを取得
                    Response res = new Response();
                    //Frameヘッダが存在する場合に、シリアル番号を取得する
                    string livescopeFrameNumber = GetResponseHeader("Livescope-Frame-Number");
                    //Frameヘッダが存在しない場合、シリアル番号を-1とする
                    res.SerialNumber = string.IsNullOrEmpty(livescopeFrameNumber) ? -1 : int.Parse(livescopeFrameNumber);
                    // Frame_Numberヘッダは、Content-Lengthヘッダの前の位置に存在するが、
                    //Content-Lengthヘッダ読み込み前に読み込みを、呼び出すと正常にヘッダが読み込めないため、
                    //Frame_Numberヘッダ確認後にAllReadする
                    res.JpegImageData = ReadAll();

                    // The result is set only when Connect succeeds. A non-numeric frame header
                    // makes int.Parse throw, and the run ends through the catch block.
                    args.Result = res;
                }
            }
            catch (Exception ex)
            {
                // A failure that happens while a cancel is pending is reported as a cancellation
                // instead of an error.
                if (parentHandle.CancellationPending)
                {
                    args.Cancel = true;
                }
                else
                {
                    throw ex;
                }
            }
            finally
            {
                //"cancleAsync"で処理を中断しても、ネットワークストリームは開いたままになるため、
                //必ずコネクションを閉じること
                Disconnect();
            }
        }

        /// <summary>
        /// image.cgiの完了ハンドラ
        /// </summary>
        /// <param name="sender">Backgroundworker</param>
        /// <param name="args">引数</param>
        private void VideoImageWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
            // The checks run in a fixed order, cancelled, then error, then success, so exactly one
            // callback fires for each run.
            if (args.Cancelled)
            {
                if (Cancelled != null)
                {
                    Cancelled();
                }
                return;
            }
            if (args.Error != null)
            {
                if (Except != null)
                {
                    Except(args.Error);
                }
                return;
            }

            //通信成功時
            if (VideoImageCompleted != null)
            {
                // The result is null when Connect returned false without throwing.
                Response response = args.Result as Response;
                if (null != response)
                {
                    VideoImageCompleted(response.SerialNumber, response.JpegImageData);
                }
                else
                {
                    // In that case the caller receives -1 and null. This is the same serial number
                    // that a missing frame header produces.
                    VideoImageCompleted(-1, null);
                }
            }
        }

        /// <summary>
        /// カメラから情報取得ためのコマンドストリングを作成する
        /// </summary>
        /// <param name="videoParam">videoパラメータ</param>
        /// <returns>カメラから情報取得ためのコマンドストリング</returns>
        private string GetCommandString(VideoImageParameter videoParam)
        {
            // The query is built field by field, with isFirst deciding whether an '&' is needed.
            // For example, session "abc" with Pan "10" and Zoom "zin" gives
            // "-wvhttp-01-/image.cgi?s=abc&pan=10&zoom=zin".
            string commandString = "-wvhttp-01-/image.cgi?";
            bool isFirst = true;
            if (videoParam != null)
            {
                // An empty session ID leaves the s field out.
                if (!string.IsNullOrEmpty(videoParam.SessionID))
                {
                    commandString += "s=" + videoParam.SessionID;
                    isFirst = false;
                }

                if (videoParam.VidType != null)
                {
                    // The v field is written only when at least one of the four numbers is
                    // positive. Each number that is zero or less is left out of the list.
                    if ((videoParam.VidType.Width > 0) || (videoParam.VidType.Height > 0) || (videoParam.VidType.Q > 0) || (videoParam.VidType.FrameRate > 0))
                    {
                        if (!isFirst)
                        {
                            commandString += "&";
                        }
                        isFirst = false;
                        commandString += "v=jpg";
                        if (videoParam.VidType.Width > 0)
                        {
                            commandString += ":" + videoParam.VidType.Width;
                        }
                        if (videoParam.VidType.Height > 0)
                        {
                            commandString += "x" + videoParam.VidType.Height;
                        }
                        if (videoParam.VidType.Q > 0)
                        {
                            commandString += ":" + videoParam.VidType.Q;
                        }
                        if (videoParam.VidType.FrameRate > 0)
                        {
                            commandString += ":" + videoParam.VidType.FrameRate;
                        }
                    }
                }

                // Pan, tilt and zoom are appended exactly as given. Each is omitted when null or
                // empty.
                if (!string.IsNullOrEmpty(videoParam.Pan))
                {
                    if (!isFirst)
                    {
                        commandString += "&";
                    }
                    isFirst = false;
                    commandString += "pan=" + videoParam.Pan;
                }

                if (!string.IsNullOrEmpty(videoParam.Tilt))
                {
                    if (!isFirst)
                    {
                        commandString += "&";
                    }
                    isFirst = false;
                    commandString += "tilt=" + videoParam.Tilt;
                }

                if (!string.IsNullOrEmpty(videoParam.Zoom))
                {
                    if (!isFirst)
                    {
                        commandString += "&";
                    }
                    isFirst = false;
                    commandString += "zoom=" + videoParam.Zoom;
                }
            }
            // With nothing set, the result is just the base command ending in '?'.
            return commandString;
        }

        /// <summary>
        /// Image CGI返値
        /// </summary>
        private class Response
        {
            /// <summary>
            /// シリアル番号
            /// </summary>
            public int SerialNumber { get; set; }

            /// <summary>
            /// Jpeg画像データ
            /// </summary>
            public byte[] JpegImageData { get; set; }

            /// <summary>
            /// Image CGI返値コンストラクタ
            /// </summary>
            public Response()
            {
                // These defaults match what the completion handler reports when no frame was read.
                SerialNumber = -1;
                JpegImageData = null;
            }
        }
    }
}

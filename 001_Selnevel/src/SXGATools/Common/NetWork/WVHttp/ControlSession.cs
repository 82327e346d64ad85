/*
 * Opens a camera service session through open.cgi in the background and closes one through
 * close.cgi synchronously. StartOpenCameraServer packs its arguments into an object array and
 * hands them to a BackgroundWorker. OpenWorker builds the open command, connects through the base
 * class, and parses key=value response lines into a SessionInformation. It raises
 * GetSessionInfoCompleted from the worker thread, and OpenWorkerCompleted then reports the outcome
 * through Cancelled, Except or OpenCompleted. The backgroundWorker field and the connection are
 * shared, so only one background run may be active at a time. Every path through the worker and
 * through CloseCameraServer ends in Disconnect.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace Selnevel.Common.NetWork.WVHttp
{
    /// <summary>
    /// control_session.cgiのプロトコルを管理する定義
    /// </summary>
    public class ControlSession : HttpProtocol
    {
        #region デリゲート

        /// <summary>
        /// カメラサービスオープン完了デリゲート
        /// </summary>
        public delegate void OpenCompletedDelegate();

        /// <summary>
        /// カメラサービスオープン情報デリゲート
        /// </summary>
        /// <param name="sessionInfo">セッション情報</param>
        public delegate void GetSessionInfoCompletedDelegate(SessionInformation sessionInfo);

        #endregion

        #region イベント

        /// <summary>
        /// カメラサービスオープン情報取得イベント
        /// </summary>
        public GetSessionInfoCompletedDelegate GetSessionInfoCompleted = null;

        /// <summary>
        /// カメラサービスオープン完了イベント
        /// </summary>
        public OpenCompletedDelegate OpenCompleted = null;

        #endregion

        #region メソッド

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="connectionData">コネクションデータ</param>
        public ControlSession(ConnectionData connectionData)
            : base(connectionData)
        {
        }

        /// <summary>
        /// カメラサービスオープンを開始する
        /// </summary>
        /// <param name="openParam">カメラサービスオープンパラメータ</param>
        /// <returns>true:カメラサービスオープン成功/false:カメラサービスオープン失敗</returns>
        public bool StartOpenCameraServer(ControlSessionParameter openParam)
        {
            // Passing null makes the worker fall back to a new RequestSettings with its defaults.
            return StartOpenCameraServer(openParam, null);
        }

        /// <summary>
        /// カメラサービスオープンを開始する
        /// </summary>
        /// <param name="openParam">カメラサービスオープンパラメータ</param>
        /// <param name="requestSetting">リクエスト接続設定</param>
        /// <returns>true:カメラサービスオープン成功/false:カメラサービスオープン失敗</returns>
        public bool StartOpenCameraServer(ControlSessionParameter openParam, RequestSettings requestSetting)
        {
            //すでにバックグラウンド処理中だった場合、何もしない
            if (backgroundWorker != null && backgroundWorker.IsBusy)
            {
                // A return of false here means nothing was started. The running worker keeps its
                // own parameters and callbacks.
                return false;
            }

            if (openParam == null)
            {
                return false;
            }

            // A new worker is created for each run, so handlers attached to a previous worker are
            // never attached twice to this one.
            backgroundWorker = new BackgroundWorker();
            backgroundWorker.WorkerSupportsCancellation = true;
            backgroundWorker.DoWork += new DoWorkEventHandler(OpenWorker);
            backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OpenWorkerCompleted);
            // The array order, parameter first and settings second, must match the indexes
            // OpenWorker reads. A true return only means the background run started; the outcome
            // arrives later through the callbacks.
            backgroundWorker.RunWorkerAsync(new object[] { openParam, requestSetting });
            return true;
        }


        /// <summary>
        /// カメラサービスオープンのバックグラウンド処理
        /// </summary>
        /// <param name="sender">呼び出し先</param>
        /// <param name="args">引数</param>
        private void OpenWorker(object sender, DoWorkEventArgs args)
        {
            // Unpacks the two arguments placed by StartOpenCameraServer. The settings entry may be
            // null, and it is replaced by defaults when connecting.
            object[] objArgs = args.Argument as object[];
            ControlSessionParameter openParam = objArgs[0] as ControlSessionParameter;
            RequestSettings requestSetting = objArgs[1] as RequestSettings;
            BackgroundWorker parentHandle = sender as BackgroundWorker;
            try
            {
                //コネクト
                if (Connect(GetOpenCommandString(openParam), (requestSetting == null) ? new RequestSettings() : requestSetting))
                {
                    
                    //リードライン
                    String responseLine = string.Empty;
                    // Fields not found in the response keep their defaults: empty strings, and
                    // zero for duration and priority.
                    SessionInformation sessionInfo = new SessionInformation();
                    do
                    {
                        // Cancellation is checked once per line, so a pending cancel is seen
                        // before the next read. After the break, GetSessionInfoCompleted still
                        // fires with whatever was parsed so far.
                        if (parentHandle.CancellationPending)
                        {
                            args.Cancel = true;
                            break;
                        }

                        // The loop ends at the first empty or null line, which marks the end of
                        // the response body.
                        responseLine = ReadLine();

                        if (!string.IsNullOrEmpty(responseLine))
                        {
                            // Only lines that split into exactly two parts are used. A value that
                            // itself contains '=' splits into three parts and is ignored. For
                            // example, the line "s.duration:=60" gives the key "s.duration:" and
                            // the value "60".
                            string[] splitResponseLine = responseLine.Split('=');
                            if (splitResponseLine.Length == 2)
                            {


                                // Keys are matched with their trailing colon and with exact case;
                                // unknown keys are skipped silently.
                                switch (splitResponseLine[0])
                                {
                                    //セッションID
                                    case "s:":
                                        {
                                            sessionInfo.SessionID = splitResponseLine[1];
                                        }
                                        break;
                                    //指定IPアドレスの記録
                                    case "s.origin:":
                                        {
                                            sessionInfo.Host = splitResponseLine[1];
                                        }
                                        break;
                                    //接続時間(秒)
                                    case "s.duration:":
                                        {
                                            // int.Parse throws on a non-numeric value. The
                                            // exception leaves the loop, reaches the catch, and
                                            // ends the run through Except unless a cancel is
                                            // pending.
                                            sessionInfo.Duration = int.Parse(splitResponseLine[1]);
                                        }
                                        break;
                                    //カメラサービスの優先順位
                                    case "s.priority:":
                                        {
                                            sessionInfo.Priority = int.Parse(splitResponseLine[1]);
                                        }
                                        break;
                                    //ビデオストリーム
                                    case "v:":
                                        {
                                            sessionInfo.VideoStream = splitResponseLine[1];
                                        }
                                        break;
                                }
                            }
                        }
                    }
                    while (!string.IsNullOrEmpty(responseLine));

                    // This callback runs on the worker thread, not on the thread that started the
                    // run. It fires before OpenCompleted, which is raised later from the
                    // completion handler.
                    if (GetSessionInfoCompleted != null)
                    {
                        GetSessionInfoCompleted(sessionInfo);
                    }
                }
                else
                {
                    throw new InvalidOperationException("Could not connect to the camera service.");
                }
            }
            catch (Exception ex)
            {
                // Any failure that occurs while a cancel is pending is reported as a cancellation
                // rather than as an error.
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
        /// カメラサービスオープンの完了ハンドラ
        /// </summary>
        /// <param name="sender">Backgroundworker</param>
        /// <param name="args">引数</param>
        private void OpenWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
            // Runs on the synchronization context captured when RunWorkerAsync was called. The
            // checks go in a fixed order, cancellation first, then error, then success, so exactly
            // one of the three callbacks is invoked for each run.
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
            if (OpenCompleted != null)
            {
                // When Connect returned false, the run ends through Except instead of OpenCompleted.
                OpenCompleted();
            }
        }


        /// <summary>
        /// カメラサービスオープン要求用コマンドストリングを作成する
        /// </summary>
        /// <param name="openParam">カメラサービスオープンパラメータ</param>
        /// <returns>カメラサービスオープン要求用コマンドストリング</returns>
        private string GetOpenCommandString(ControlSessionParameter openParam)
        {
            // The query is built by appending fields, and isFirst decides whether an '&' separator
            // is needed. For example, Priority 5, a VidType of 640x480 with Q 0 and FrameRate 10,
            // and OpnType Admin give
            // "-wvhttp-01-/open.cgi?priority=5&v=jpg:640x480:10&type=admin".
            string commandString = "-wvhttp-01-/open.cgi?";
            bool isFirst = true;
            if (openParam != null)
            {
                // A priority of zero or less is treated as unset, and the field is left out.
                if (openParam.Priority > 0)
                {
                    commandString += "priority=" + openParam.Priority;
                    isFirst = false;
                }

                // The video field is written only if at least one of its four numbers is positive.
                // Each number that is zero or less is left out of the colon-separated list.
                if (openParam.VidType != null)
                {
                    if ((openParam.VidType.Width > 0) || (openParam.VidType.Height > 0) || (openParam.VidType.Q > 0) || (openParam.VidType.FrameRate > 0))
                    {
                        if (!isFirst)
                        {
                            commandString += "&";
                        }
                        isFirst = false;
                        // The format is always jpg. Width, height, quality and frame rate are
                        // added after it in that order, each only when positive.
                        commandString += "v=jpg";
                        if (openParam.VidType.Width > 0)
                        {
                            commandString += ":" + openParam.VidType.Width;
                        }
                        if (openParam.VidType.Height > 0)
                        {
                            commandString += "x" + openParam.VidType.Height;
                        }
                        if (openParam.VidType.Q > 0)
                        {
                            commandString += ":" + openParam.VidType.Q;
                        }
                        if (openParam.VidType.FrameRate > 0)
                        {
                            commandString += ":" + openParam.VidType.FrameRate;
                        }
                    }
                }



                // A Normal type with no type string adds nothing. A Normal type with a type string
                // reaches the default branch and sends that string as the type.
                if ((openParam.OpnType != ControlSessionParameter.OpenType.Normal) ||
                     !(string.IsNullOrEmpty(openParam.OpnTypeString)))
                {
                    string tmpParamStr = string.Empty;
                    // The named types map to fixed values and ignore OpnTypeString. Mask, Preset
                    // and MD all share one value. Any other type sends "type=" followed by
                    // OpnTypeString.
                    switch (openParam.OpnType)
                    {
                        case ControlSessionParameter.OpenType.Panorama:
                            tmpParamStr = "type=panorama";
                            break;
                        case ControlSessionParameter.OpenType.Admin:
                            tmpParamStr = "type=admin";
                            break;
                        case ControlSessionParameter.OpenType.Mask:
                        case ControlSessionParameter.OpenType.Preset:
                        case ControlSessionParameter.OpenType.MD:
                            tmpParamStr = "type=st";
                            break;
                        case ControlSessionParameter.OpenType.IDC:
                            tmpParamStr = "type=st:va";
                            break;
                        default:
                            // If OpnTypeString is empty here, the field still goes out as "type="
                            // with no value, because the assembled text is not empty.
                            tmpParamStr = "type=" + openParam.OpnTypeString;
                            break;
                    }

                    if (!string.IsNullOrEmpty(tmpParamStr))
                    {
                        if (!isFirst)
                        {
                            commandString += "&";
                        }
                        isFirst = false;
                        commandString += tmpParamStr;
                    }
                }
            }
            // With a null parameter or nothing set, the result is just the base command ending in
            // '?'.
            return commandString;
        }

        /// <summary>
        /// カメラサービスクローズを開始する
        /// </summary>
        /// <param name="sessionID">セッションID</param>
        /// <returns>true:カメラサービスクローズ成功/false:カメラサービスクローズ失敗</returns>
        public bool CloseCameraServer(string sessionID)
        {
            return CloseCameraServer(sessionID, null);
        }

        /// <summary>
        /// カメラサービスクローズを開始する
        /// </summary>
        /// <param name="sessionID">セッションID</param>
        /// <param name="requestSetting">リクエスト接続設定</param>
        /// <returns>true:カメラサービスクローズ成功/false:カメラサービスクローズ失敗</returns>
        public bool CloseCameraServer(string sessionID, RequestSettings requestSetting)
        {
            // A null or empty session ID returns false without opening a connection.
            if (string.IsNullOrEmpty(sessionID))
            {
                return false;
            }

            // The close runs on the caller's thread and blocks until the response has been read.
            // It does not use the background worker.
            try
            {
                //コネクト
                if (Connect("-wvhttp-01-/close.cgi?s=" + sessionID, (requestSetting == null) ? new RequestSettings() : requestSetting))
                {
                    //応答メッセージを読み込む
                    ReadAll();
                }
            } 
            catch
            {
                // Any exception from connecting or reading is turned into false. The finally block
                // still disconnects before the value is returned.
                return false;
            }
            finally
            {
                //"cancleAsync"で処理を中断しても、ネットワークストリームは開いたままになるため、
                //必ずコネクションを閉じること
                Disconnect();
            }
            // True is also returned when Connect reports false without throwing; in that case no
            // response is read.
            return true;
        }
        #endregion

    }
}

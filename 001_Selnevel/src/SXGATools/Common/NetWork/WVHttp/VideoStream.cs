/*
 * Reads a multipart JPEG stream from video.cgi on a background worker. StartVideoStream passes the
 * parameter and the optional settings to VideoStreamWorker. VideoStreamWorker connects and reads
 * each part's boundary, content type, length and image bytes in turn. It raises ImageCompleted for
 * each frame on the worker thread. The stream ends normally only at the closing boundary; any
 * other interruption is turned into a WebException. VideoStreamWorkerCompleted then raises
 * Cancelled, Except or VideoStreamCompleted. The connection and backgroundWorker are shared
 * through the base class, so one stream runs at a time, and each run disconnects in its finally
 * block.
 */
using System;
using System.ComponentModel;
using System.Net;

namespace Selnevel.Common.NetWork.WVHttp
{
    /// <summary>
    /// video.cgiのプロトコルを管理する定義
    /// </summary>
    public class VideoStream : HttpProtocol
    {
        #region デリゲート

        /// <summary>
        /// 画像取得完了デリゲート
        /// </summary>
        public delegate void ImageCompletedDelegate(byte[] imageData);

        /// <summary>
        /// 映像取得完了デリゲート
        /// </summary>
        public delegate void VideoStreamCompletedDelegate();

        #endregion

        #region イベント

        /// <summary>
        /// 映像取得完了イベント
        /// </summary>
        public VideoStreamCompletedDelegate VideoStreamCompleted = null;

        /// <summary>
        /// 画像取得完了イベント
        /// </summary>
        public ImageCompletedDelegate ImageCompleted = null;

        #endregion

        #region メソッド

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="connectionData">コネクションデータ</param>
        public VideoStream(ConnectionData connectionData)
            : base(connectionData)
        {
        }

        /// <summary>
        /// 非同期通信を開始する
        /// </summary>
        /// <param name="videoParam">ビデオストリームパラメータ</param>
        /// <returns>true:video.cgi完了/false:video.cgi失敗</returns>
        public bool StartVideoStream(VideoStreamParameter videoParam)
        {
            // Null settings make the worker connect with a new RequestSettings with its defaults.
            return StartVideoStream(videoParam, null);
        }

        /// <summary>
        /// 非同期通信を開始する
        /// </summary>
        /// <param name="videoParam">ビデオストリームパラメータ</param>
        /// <param name="requestSetting">リクエスト接続設定</param>
        /// <returns>true:video.cgi完了/false:video.cgi失敗</returns>
        public bool StartVideoStream(VideoStreamParameter videoParam, RequestSettings requestSetting)
        {
            //すでにバックグラウンド処理中だった場合、何もしない
            if (backgroundWorker != null && backgroundWorker.IsBusy)
            {
                return false;
            }

            if (videoParam == null)
            {
                return false;
            }

            // Returns false without starting anything if a run is active or the parameter is null.
            // A fresh worker per run keeps the handlers from stacking.
            backgroundWorker = new BackgroundWorker();
            backgroundWorker.WorkerSupportsCancellation = true;
            backgroundWorker.DoWork += new DoWorkEventHandler(VideoStreamWorker);
            backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(VideoStreamWorkerCompleted);
            backgroundWorker.RunWorkerAsync(new object[] { videoParam, requestSetting });
            return true;
        }

        #endregion


        #region ハンドラ

        /// <summary>
        /// video.cgiのバックグラウンド処理
        /// </summary>
        /// <param name="sender">呼び出し先</param>
        /// <param name="args">引数</param>
        private void VideoStreamWorker(object sender, DoWorkEventArgs args)
        {
            // The indexes must match the array order built in StartVideoStream. objArgs[1] may be
            // null.
            object[] objArgs = args.Argument as object[];
            VideoStreamParameter videoParam = objArgs[0] as VideoStreamParameter;
            RequestSettings requestSetting = objArgs[1] as RequestSettings;
            BackgroundWorker parentHandle = sender as BackgroundWorker;

            try
            {
                //コネクト
                if (Connect(GetCommandString(videoParam), (requestSetting == null) ? new RequestSettings() : requestSetting))
                {
                    //Jpegイメージを取得
                    bool isCompleted = true;
                    string boundaryLine;
                    string sectionHeader;
                    string sectionContentLength;
                    // Each pass reads one part in order: boundary line, content type line, length
                    // line, one skipped line, the image bytes, then one trailing line. Reading in
                    // a different order would misalign every following part.
                    while (true)
                    {

                        // Cancellation is checked only between parts. A cancel requested during a
                        // blocking read is seen after that read returns or throws.
                        if (parentHandle.CancellationPending == true)
                        {
                            isCompleted = false;
                            args.Cancel = true;
                            break;
                        }

                        //バウンダリ行を読み込む
                        boundaryLine = ReadLine();

                        // ストリーミング終了行か
                        if (boundaryLine.CompareTo("--boundary--") == 0)
                        {
                            // The closing boundary is the only normal end. Clearing isCompleted
                            // here stops the read error below from being thrown.
                            isCompleted = false;
                            break;
                        }

                        // バウンダリ行以外が読み込まれたか
                        if (boundaryLine.CompareTo("--boundary") != 0)
                        {
                            // Any unexpected line leaves the loop with isCompleted still true. The
                            // run then ends with a ReceiveFailure error.
                            break;
                        }

                        //セクションヘッダ行を読み込む
                        sectionHeader = ReadLine();

                        //セクションヘッダがJPEGかチェック
                        if (sectionHeader.CompareTo("Content-Type: image/jpeg") != 0)
                        {
                            // The content type must match this exact text, including its case and
                            // the single space.
                            break;
                        }

                        //Contentヘッダ情報から、イメージサイズを取得
                        sectionContentLength = ReadLine();
                        // Zero or a negative size ends the stream as an error. This covers a
                        // non-Content-Length line, which gives -1, and an unparsable number, which
                        // gives 0.
                        int sectionContentSize = GetImageSizeByContentLength(sectionContentLength);
                        if (sectionContentSize <= 0)
                        {
                            break;
                        }

                        //ヘッダ以降のIMG表記部分を読み込む
                        ReadLine();

                        // A null result from ReadByte means the bytes could not be read. It is
                        // treated like any other format break.
                        byte[] imageData = ReadByte(sectionContentSize);
                        if (null == imageData)
                        {
                            break;
                        }
                        if (ImageCompleted != null)
                        {
                            // Each frame is delivered on the worker thread as soon as it is read,
                            // before the trailing line is consumed.
                            ImageCompleted(imageData);
                        }

                        //補完部分を読み込む
                        ReadLine();

                    } // while(true)

                    // This is reached after a format break, unless a cancel is pending or the
                    // closing boundary was seen.
                    if (isCompleted && !parentHandle.CancellationPending)
                    {
                        throw new WebException("video.cgi read error", System.Net.WebExceptionStatus.ReceiveFailure);
                    }
                }
                else
                {
                    // A connection that is refused without an exception still ends the run as an
                    // error, here with a ConnectFailure status.
                    throw new WebException("video.cgi connect error", System.Net.WebExceptionStatus.ConnectFailure);
                }
            }
            catch (Exception ex)
            {
                // Any exception thrown while a cancel is pending is reported as a cancellation.
                // This includes the two WebExceptions raised above.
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
        /// video.cgiの完了ハンドラ
        /// </summary>
        /// <param name="sender">Backgroundworker</param>
        /// <param name="args">引数</param>
        private void VideoStreamWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
            // The checks run in a fixed order, cancelled, then error, then success, so each run
            // raises exactly one of the three callbacks.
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
            if (VideoStreamCompleted != null)
            {
                // This fires after a "--boundary--" line.
                VideoStreamCompleted();
            }
        }


        /// <summary>
        /// video.cgiのコマンドストリングを作成する
        /// </summary>
        /// <param name="videoParam">ビデオパラメータ</param>
        /// <returns>カメラから情報取得ためのコマンドストリング</returns>
        private string GetCommandString(VideoStreamParameter videoParam)
        {
            // The query fields are appended with '&' separators, controlled by isFirst. For
            // example, session "x", 320x240 with Q and FrameRate both 0, and Duration 30 give
            // "-wvhttp-01-/video.cgi?s=x&v=jpg:320x240&duration=30".
            string commandString = "-wvhttp-01-/video.cgi?";
            bool isFirst = true;
            if (videoParam != null)
            {
                if (!string.IsNullOrEmpty(videoParam.SessionID))
                {
                    commandString += "s=" + videoParam.SessionID;
                    isFirst = false;
                }

                if (videoParam.VidType != null)
                {
                    // The video field is written only when at least one number is positive. Each
                    // number that is zero or less is dropped from the list.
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

                // The default duration of -1, and zero, both leave the field out.
                if (videoParam.Duration > 0)
                {
                    if (!isFirst)
                    {
                        commandString += "&";
                    }
                    commandString += "duration=" + videoParam.Duration;
                    isFirst = false;
                }
            }
            return commandString;
        }

        /// <summary>
        /// Content-Length行から画像サイズを取得する
        /// </summary>
        /// <param name="contentLength">contentLength</param>
        /// <returns>画像サイズ（Content-Length行でない場合は-1）</returns>
        private int GetImageSizeByContentLength(string contentLength)
        {
            // The line must start with this exact prefix, case and space included, and must be
            // longer than the prefix. "Content-Length: " alone therefore returns -1.
            string strLength = "Content-Length: ";
            if ((contentLength.Length > strLength.Length) &&
                0 == string.Compare(contentLength, 0, strLength, 0, strLength.Length))
            {
                int imageSize = 0;
                // All occurrences of the prefix are removed before parsing. If TryParse fails,
                // imageSize is 0. For example, "Content-Length: 1234" gives 1234, and
                // "Content-Length: abc" gives 0.
                int.TryParse(contentLength.Replace(strLength, ""), out imageSize);
                return imageSize;
            }
            // -1 marks a line that is not a Content-Length header at all. The caller stops reading
            // on this value, just as it does for 0.
            return -1;
        }
        #endregion
    }
}

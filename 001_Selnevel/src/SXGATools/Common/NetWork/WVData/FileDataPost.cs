/*
 * Uploads file data to the camera with a POST to -wvdata-/FileData on a BackgroundWorker.
 * StartFileDataPost refuses while an earlier transfer is busy or when the parameter is null.
 * FileDataPostWorker forces POST, no caching and no keep-alive onto the request settings, attaches
 * the file bytes as the body, and sets a JPEG content type for .jpg and .jpeg paths. It builds the
 * query from path, offset and overwrite, and the worker's completion calls Cancelled, Except or
 * FileDataPostCompleted.
 */
namespace Selnevel.Common.NetWork.WVData {
    using System;
    using System.IO.Compression;

    /// <summary>
    /// 静止画データの適用を行うクラスです。
	/// </summary>
	/// <remarks>このクラスに適用される認証方式は、カメラあるいはプロキシから通知された認証方式になります。</remarks>
    public class FileDataPost : HttpProtocol {
        #region デリゲート
        /// <summary>
        /// 処理完了を知らせるデリゲートを定義します。
        /// </summary>
        public delegate void FileDataPostCompletedDelegate();
        #endregion デリゲート

        #region イベント
        /// <summary>
        /// 静止画データの適用が完了したイベントを公開します。
        /// </summary>
        public FileDataPostCompletedDelegate FileDataPostCompleted;
        #endregion イベント

        #region コンストラクタ
        /// <summary>
        /// コンストラクタです。
        /// </summary>
        /// <param name="connectionData">接続データ</param>
        public FileDataPost(ConnectionData connectionData)
            : base(connectionData) {
        }
        #endregion コンストラクタ

        #region メソッド
        /// <summary>
        /// 静止画データの適用を開始します。
        /// </summary>
        /// <param name="setFileDataParam">静止画データ適用要求のパラメータ</param>
        /// <returns>処理開始の成否</returns>
        public bool StartFileDataPost(FileDataPostParameter setFileDataParam) {
            return StartFileDataPost(setFileDataParam, (RequestSettings)null);
        }
        /// <summary>
        /// 静止画データの適用を開始します。
        /// </summary>
        /// <param name="setFileDataParam">静止画データ適用要求のパラメータ</param>
        /// <param name="requestSetting">リクエスト設定</param>
        /// <returns>処理開始の成否</returns>
        public bool StartFileDataPost(FileDataPostParameter setFileDataParam, RequestSettings requestSetting) {
            // Allows one transfer per instance at a time. A start while busy returns false.
            if (backgroundWorker != null && backgroundWorker.IsBusy) {
                return false;
            }
            if (setFileDataParam == null) {
                return false;
            }

            backgroundWorker = new System.ComponentModel.BackgroundWorker();
            backgroundWorker.WorkerSupportsCancellation = true;
            backgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(FileDataPostWorker);
            backgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(FileDataPostWorkerCompleted);
            // Parameter and settings are passed as an object array and unpacked in the same order
            // by the worker.
            backgroundWorker.RunWorkerAsync(new object[] { setFileDataParam, requestSetting });

            return true;
        }

        /// <summary>
        /// 静止画データ適用処理通信要求を非同期処理として開始します。
        /// </summary>
        /// <param name="sender">このイベントの送信元</param>
        /// <param name="args">静止画データ適用処理通信要求完了時に格納した完了事象</param>
        private void FileDataPostWorker(object sender, System.ComponentModel.DoWorkEventArgs args) {
            object[] param = args.Argument as object[];
            FileDataPostParameter setFileDataParam = param[0] as FileDataPostParameter;
            RequestSettings requestSettings = param[1] as RequestSettings;
            System.ComponentModel.BackgroundWorker dojob = (System.ComponentModel.BackgroundWorker)sender;

            // A caller-supplied RequestSettings is changed in place, and its Method, CacheLevel,
            // KeepAlive and ContentData are overwritten for this upload.
            if (requestSettings == null) {
                requestSettings = new RequestSettings();
            }
            requestSettings.Method = RequestSettings.MethodType.POST;
            requestSettings.CacheLevel = System.Net.Cache.RequestCacheLevel.NoCacheNoStore;
            requestSettings.KeepAlive = false;
            requestSettings.ContentData = setFileDataParam.FileData;
            if (!string.IsNullOrEmpty(setFileDataParam.FilePath)) {
                // The last dot-separated part is taken as the extension and compared without
                // regard to case, so "img/a.JPG" yields "JPG" and image/jpeg. Any other extension
                // leaves ContentType as it was.
                string[] chips = setFileDataParam.FilePath.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                if (string.Compare(chips[chips.Length - 1], "jpg", true) == 0 ||
                    string.Compare(chips[chips.Length - 1], "jpeg", true) == 0) {
                    requestSettings.ContentType = "image/jpeg"; // "image/jpeg"で固定
                }
            }

            try {
                if (Connect(GetFileDataPostCommandString(setFileDataParam), requestSettings)) {
                    // The response body is read and not used, so the completion carries no data.
                    ReadAll();
                }
            }
            catch (Exception error) {
                // An error raised while cancellation is pending counts as a cancel. Any other
                // error is rethrown and reaches Except through the worker's completion.
                if (dojob.CancellationPending == true) {
                    args.Cancel = true;
                }
                else {
                    throw error;
                }
            }
            finally {
                // Runs on every path, including cancellation and errors.
                Disconnect();
            }
        }

        /// <summary>
        /// 静止画データ適用処理通信要求が完了時の処理を行います。
        /// </summary>
        /// <param name="sender">このイベントの送信元</param>
        /// <param name="args">静止画データ適用処理通信要求完了時に格納した完了事象</param>
        private void FileDataPostWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs args) {
            // Cancelled comes first, then Error, and only a clean finish raises
            // FileDataPostCompleted.
            if (args.Cancelled) {
                if (Cancelled != null) {
                    Cancelled();
                }
            }
            else if (args.Error != null) {
                if (Except != null) {
                    Except(args.Error);
                }
            }
            else {
                if (FileDataPostCompleted != null) {
                    FileDataPostCompleted();
                }
            }
        }


        /// <summary>
        /// 静止画データ適用用ウェブサーバAPIのコマンド文を取得します。
        /// </summary>
        /// <param name="setFileDataParam">静止画データ適用パラメータ</param>
        /// <returns>静止画データ適用用ウェブサーバAPIのコマンド文</returns>
        private string GetFileDataPostCommandString(FileDataPostParameter setFileDataParam) {
            // The string starts with the trailing '?' and adds each present argument with '&'
            // between them, with path appended as given. For example, path "a.jpg", Offset 10 and
            // OverWrite true give "-wvdata-/FileData?path=a.jpg&offset=10&overwrite=yes". With
            // nothing set, the string ends at '?'.
            string commandString = "-wvdata-/FileData?";
            bool firstArgument = true;

            if (setFileDataParam != null) {
                if (!string.IsNullOrEmpty(setFileDataParam.FilePath)) {
                    commandString += "path=" + setFileDataParam.FilePath;
                    firstArgument = false;
                }

                // An Offset of 0 or less is left out.
                if (setFileDataParam.Offset > 0) {
                    if (!firstArgument) {
                        commandString += "&";
                    }
                    commandString += "offset=" + setFileDataParam.Offset.ToString();
                    firstArgument = false;
                }

                // Overwrite is sent only when requested, and never as "no".
                if (setFileDataParam.OverWrite) {
                    if (!firstArgument) {
                        commandString += "&";
                    }
                    commandString += "overwrite=yes";
                    firstArgument = false;
                }
            }

            return commandString;
        }
        #endregion メソッド
    }
}

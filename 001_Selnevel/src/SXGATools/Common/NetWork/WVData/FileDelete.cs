/*
 * Deletes one file on the camera by requesting -wvdata-/FileDelete with the given path on a
 * BackgroundWorker. StartFileDelete refuses while an earlier request is busy or when the path is
 * empty. The worker reads and discards the response and disconnects on every path. Its completion
 * calls Cancelled, Except or FileDeleteCompleted.
 */
namespace Selnevel.Common.NetWork.WVData {
	using System;

	/// <summary>
	/// 静止画データを削除するクラスです。
	/// </summary>
	/// <remarks>このクラスに適用される認証方式は、カメラあるいはプロキシから通知された認証方式になります。</remarks>
	public class FileDelete : HttpProtocol {
		#region デリゲート
		/// <summary>
		/// 処理完了を知らせるデリゲートを定義します。
		/// </summary>
		public delegate void FileDeleteCompletedDelegate();
		#endregion デリゲート

		#region イベント
		/// <summary>
		/// 指定ファイルの削除が完了したイベントを公開します。
		/// </summary>
		public FileDeleteCompletedDelegate FileDeleteCompleted;
		#endregion イベント

		/// <summary>
		/// コンストラクタです。
		/// </summary>
		/// <param name="connectionData">接続データ</param>
		public FileDelete(ConnectionData connectionData)
			: base(connectionData) {
		}

		/// <summary>
		/// 指定ファイルの削除を開始します。
		/// </summary>
		/// <param name="filePath">削除する静止画ファイルのパス</param>
		/// <returns>処理開始の成否</returns>
		public bool StartFileDelete(string filePath) {
			return StartFileDelete(filePath, (RequestSettings)null);
		}
		/// <summary>
		/// 指定ファイルの削除を開始します。
		/// </summary>
		/// <param name="filePath">削除する静止画ファイルのパス</param>
		/// <param name="requestSetting">リクエスト設定</param>
		/// <returns>処理開始の成否</returns>
		public bool StartFileDelete(string filePath, RequestSettings requestSetting) {
			// Allows one request per instance at a time. A start while busy returns false and is
			// not queued.
			if (backgroundWorker != null && backgroundWorker.IsBusy) {
				return false;
			}
			// A null or empty path is refused here, before any worker is created.
			if (string.IsNullOrEmpty(filePath)) {
				return false;
			}

			backgroundWorker = new System.ComponentModel.BackgroundWorker();
			backgroundWorker.WorkerSupportsCancellation = true;
			backgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(FileDeleteWorker);
			backgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(FileDeleteWorkerCompleted);
			backgroundWorker.RunWorkerAsync(new object[] { filePath, requestSetting });

			return true;
		}

		/// <summary>
		/// 標準画像データ削除処理通信要求を非同期処理として開始します。
		/// </summary>
		/// <param name="sender">このイベントの送信元</param>
		/// <param name="args">標準画像データ削除処理要求完了時に格納した完了事象</param>
		private void FileDeleteWorker(object sender, System.ComponentModel.DoWorkEventArgs args) {
			object[] param = args.Argument as object[];
			string filePath = param[0] as string;
			RequestSettings requestSettings = param[1] as RequestSettings;
			System.ComponentModel.BackgroundWorker dojob = (System.ComponentModel.BackgroundWorker)sender;

			try {
				// The path goes into the query as given, and a null RequestSettings is replaced by
				// a default one. The response is read and not used.
				if (Connect("-wvdata-/FileDelete?path=" + (filePath == null ? string.Empty : filePath), requestSettings == null ? new RequestSettings() : requestSettings)) {
					ReadAll();
				}
			} catch (Exception error) {
				// An error raised while cancellation is pending counts as a cancel. Otherwise it
				// is rethrown and reaches Except.
				if (dojob.CancellationPending == true) {
					args.Cancel = true;
				} else {
					throw error;
				}
			} finally {
				Disconnect();
			}
		}

		/// <summary>
		/// 標準画像データ削除処理通信要求が完了時の処理を行います。
		/// </summary>
		/// <param name="sender">このイベントの送信元</param>
		/// <param name="args">標準画像データ削除処理要求完了時に格納した完了事象</param>
		private void FileDeleteWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs args) {
			// Cancellation is checked first, then Error, and only a clean finish raises
			// FileDeleteCompleted.
			if (args.Cancelled) {
				if (Cancelled != null) {
					Cancelled();
				}
			} else if (args.Error != null) {
				if (Except != null) {
					Except(args.Error);
				}
			} else {
				if (FileDeleteCompleted != null) {
					FileDeleteCompleted();
				}
			}
		}
	}
}

/*
 * Downloads one file from the camera's -wvdata-/FileData endpoint on a BackgroundWorker.
 * StartFileDataGet refuses to start while an earlier transfer is busy or when the path is empty,
 * and otherwise runs FileDataGetWorker. The worker reads the body in 1024-byte chunks into a
 * buffer sized by Content-Length and reports percentage progress. The worker's completion sends a
 * cancellation to Cancelled and an exception to Except, and otherwise passes the bytes, or null,
 * to FileDataGetCompleted.
 */
namespace Selnevel.Common.NetWork.WVData {
    using System;
	using System.ComponentModel;

	/// <summary>
	/// 静止画データを取得します。
	/// </summary>
	/// <remarks>このクラスに適用される認証方式は、カメラあるいはプロキシから通知された認証方式になります。</remarks>
	public class FileDataGet : HttpProtocol {
		#region デリゲート
		/// <summary>
		/// 処理完了を知らせるデリゲートを定義します。
		/// </summary>
		/// <param name="fileData">静止画データ</param>
		public delegate void FileDataGetCompletedDelegate(byte[] fileData);

		/// <summary>
		/// 受信の進捗を知らせデリゲートを定義します。
		/// </summary>
		/// <param name="progressPercentage">進捗率</param>
		public delegate void FileDataGetProgressChangedDelegate(int progressPercentage);
		#endregion デリゲート

		#region イベント
		/// <summary>
		/// 指定ファイルのファイルデータの受信を進捗を通知するイベントを公開します。
		/// </summary>
		public FileDataGetProgressChangedDelegate FileDataGetProgressChanged;

		/// <summary>
		/// 指定ファイルのファイルデータの受信が完了したことを通知するイベントを公開します。
		/// </summary>
		public FileDataGetCompletedDelegate FileDataGetCompleted;
		#endregion イベント

		/// <summary>
		/// コンストラクタです。
		/// </summary>
		/// <param name="connectionData">接続データ</param>
		public FileDataGet(ConnectionData connectionData)
			: base(connectionData) {
		}

		/// <summary>
		/// 指定ファイルのファイルデータの取得を開始します。
		/// </summary>
		/// <param name="filePath">取得する静止画ファイルのパス</param>
		/// <returns>処理開始の成否</returns>
		public bool StartFileDataGet(string filePath) {
			return StartFileDataGet(filePath, (RequestSettings)null);
		}
		/// <summary>
		/// 指定ファイルのファイルデータの取得を開始します。
		/// </summary>
		/// <param name="filePath">取得する静止画ファイルのパス</param>
		/// <param name="requestSetting">リクエスト設定</param>
		/// <returns>処理開始の成否</returns>
		public bool StartFileDataGet(string filePath, RequestSettings requestSetting) {
			// Allows one transfer per instance at a time. A start while busy returns false and is
			// not queued.
			if (backgroundWorker != null && backgroundWorker.IsBusy) {
				return false;
			}
			if (string.IsNullOrEmpty(filePath)) {
				return false;
			}

			backgroundWorker = new System.ComponentModel.BackgroundWorker();
			backgroundWorker.WorkerSupportsCancellation = true;
			backgroundWorker.WorkerReportsProgress = true;	// 進捗報告を行う
			backgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(FileDataGetWorker);
			backgroundWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(FileDataGetPrgChanged);
			backgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(FileDataGetWorkerCompleted);
			// Path and settings travel as an object array, which FileDataGetWorker unpacks in the
			// same order.
			backgroundWorker.RunWorkerAsync(new object[]{filePath, requestSetting});

			return true;
		}

		/// <summary>
		/// 標準画像データ転送処理通信要求を非同期処理として開始します。
		/// </summary>
		/// <param name="sender">このイベントの送信元</param>
		/// <param name="args">標準画像データ転送処理要求完了時に格納した完了事象</param>
		private void FileDataGetWorker(object sender, System.ComponentModel.DoWorkEventArgs args) {
			object[] param = args.Argument as object[];
			string filePath = param[0] as string;
			RequestSettings requestSettings = param[1] as RequestSettings;
			System.ComponentModel.BackgroundWorker bw = (System.ComponentModel.BackgroundWorker)sender;

			try {
				// A null RequestSettings is replaced by a default one. When Connect returns false,
				// nothing is read and Result stays null.
				if (Connect("-wvdata-/FileData?path=" + (filePath == null? string.Empty : filePath), requestSettings == null? new RequestSettings() : requestSettings)) {
					if (httpWebResponse.ContentLength > 0) {
						byte[] readBuff;
						// The buffer is sized from Content-Length, so a body longer than announced
						// makes CopyTo throw, and the exception reaches Except.
						byte[] allData = new byte[httpWebResponse.ContentLength];
						int writePos = 0;
						do {
							if (bw.CancellationPending) {
								args.Cancel = true;
								break;
							}
							readBuff = ReadByte(1024);
							if (readBuff != null) {
								readBuff.CopyTo(allData, writePos);
								writePos += readBuff.Length;
								// Progress is bytes so far divided by Content-Length, so 1024 of
								// 4096 bytes reports 25.
								bw.ReportProgress((int)((double)writePos / httpWebResponse.ContentLength * 100));
							}
						} while (readBuff != null);
						// A cancellation also leaves the loop early. The short count then throws,
						// and the catch below turns it back into a cancel because
						// CancellationPending is still set.
						if (writePos != httpWebResponse.ContentLength) {
							throw new System.Net.WebException("The reception data is not enough.", null, System.Net.WebExceptionStatus.Success, httpWebResponse);
						}
						args.Result = allData;
					} else {
						// With no positive Content-Length, nothing is read and Result stays null,
						// so completion passes null to FileDataGetCompleted.
						bw.ReportProgress(100);
					}
				}
			} catch (Exception error) {
				if (bw.CancellationPending == true) {
					args.Cancel = true;
				} else {
					throw error;
				}
			} finally {
				// Runs on every path, including cancellation and errors.
				Disconnect();
			}
		}

		/// <summary>
		/// 進捗度変更時の処理を行います。
		/// </summary>
		/// <param name="sender">イベントの通知元</param>
		/// <param name="e">イベントの引数</param>
		private void FileDataGetPrgChanged(object sender, ProgressChangedEventArgs e) {
			if (FileDataGetProgressChanged != null) {
				FileDataGetProgressChanged(e.ProgressPercentage);
			}
		}

		/// <summary>
		/// 標準画像データ取得処理通信要求が完了時の処理を行います。
		/// </summary>
		/// <param name="sender">このイベントの送信元</param>
		/// <param name="args">標準画像データ取得処理要求完了時に格納した完了事象</param>
		private void FileDataGetWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs args) {
			// Cancelled and Error are checked before Result, because reading Result of a cancelled
			// or failed worker throws.
			if (args.Cancelled) {
				if (Cancelled != null) {
					Cancelled();
				}
			} else if (args.Error != null) {
				if (Except != null) {
					Except(args.Error);
				}
			} else {
				if (FileDataGetCompleted != null) {
					FileDataGetCompleted((args.Result == null)? null: (byte[])args.Result);
				}
			}
		}
	}
}
